// Stand-in for PsLib's Version: an MPS API environment made from the versioning URL prefix ("https://host/api/v" + environment).
using System;

namespace ElteLix.PsLib
{
    public class Version
    {
        public Version(Uri versioningUrlPrefix, string environment)
        {
            BaseUrl = versioningUrlPrefix.GetLeftPart(UriPartial.Authority) + "/";
            ApiUrlSuffix = versioningUrlPrefix.AbsolutePath.TrimStart('/') + environment.ToLowerInvariant();
        }

        public string BaseUrl { get; }

        public string ApiUrlSuffix { get; }
    }
}
