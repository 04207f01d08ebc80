using System.IO;
using System.Text;
using ElteLix.PrintScout.Common;
using Xunit;

namespace PrintTracker.Tests
{
    public class PjlContentExtractorTests
    {
        private class FakeSettings : IPjlContentExtractorSettings
        {
            public bool Enabled { get; set; } = true;
            public string MatchUserRegex { get; set; }
            public string MatchJobNameRegex { get; set; }
            public string MatchOverrideJobNameRegex { get; set; }
        }

        private static string SpoolFile(string pjl)
        {
            string path = Path.Combine(TestSpooler.NewDirectory(), "job.rps");
            File.WriteAllText(path, "\u001b%-12345X" + pjl + "@PJL ENTER LANGUAGE=PCL\r\n", Encoding.ASCII);
            return path;
        }

        [Fact]
        public void Takes_user_domain_and_job_name_from_the_header_and_replaces_a_downlevel_name()
        {
            string file = SpoolFile("@PJL JOB\r\n@PJL SET USERNAME=\"jdoe@corp\"\r\n@PJL SET JOBNAME=\"Quarterly.pdf\"\r\n");

            new PjlContentExtractor(file, null, new FakeSettings()).ExtractIfEnabled("Remote Downlevel Document", out var user, out var domain, out var document);

            Assert.Equal(("JDOE", "CORP", "Quarterly.pdf"), (user, domain, document));
        }

        [Fact]
        public void Keeps_a_real_document_name_follows_registry_patterns_and_does_nothing_when_disabled()
        {
            string file = SpoolFile("@PJL SET USERNAME=\"jdoe\"\r\n@PJL SET JOBNAME=\"Other.pdf\"\r\n@PJL COMMENT OWNER=\"asmith@sales\"\r\n");

            new PjlContentExtractor(file, null, new FakeSettings()).ExtractIfEnabled("Report.docx", out var user, out var domain, out var document);
            Assert.Equal(("JDOE", null, "Report.docx"), (user, domain, document));

            var custom = new FakeSettings { MatchUserRegex = "OWNER=\"(\\S+?)\"" };
            new PjlContentExtractor(file, null, custom).ExtractIfEnabled("Report.docx", out user, out domain, out document);
            Assert.Equal(("ASMITH", "SALES"), (user, domain));

            new PjlContentExtractor(file, null, new FakeSettings { Enabled = false }).ExtractIfEnabled("Report.docx", out user, out domain, out document);
            Assert.Equal((null, null, null), (user, domain, document));
        }
    }
}
