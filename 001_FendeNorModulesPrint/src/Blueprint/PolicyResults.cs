/*
 * XML-serializable shapes for the policy part of the profiler response. PolicyResults carries an
 * optional id, a name, a cancelled flag and a RuleViolations holder of Rule entries, each giving
 * its trigger id and action as XML attributes. All of them use the Policy namespace, the same one
 * PolicyIntegration uses to find the PolicyResults element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FendeNor.Modules.Print.Blueprint
{
    [XmlRoot(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
    public class Rule
    {
        [XmlAttribute]
        public int TriggerId { get; set; }
        [XmlAttribute]
        public string Action { get; set; }
    }

    [XmlRoot(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
    public class RuleViolations
    {
        /// <summary>
        /// Because this is XmlElement rather than XmlArray, each Rule element directly under
        /// RuleViolations becomes one list item, with no extra wrapper element.
        /// </summary>
        [XmlElement(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
        public List<Rule> Rule { get; set; }
    }

    [XmlRoot(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
    public class PolicyResults
    {
        /// <summary>
        /// Nullable, so an absent PolicyId element stays null. An absent Cancelled element leaves
        /// the flag false.
        /// </summary>
        [XmlElement(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
        public int? PolicyId { get; set; }
        [XmlElement(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
        public string PolicyName { get; set; }
        [XmlElement(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
        public bool Cancelled { get; set; }
        [XmlElement(Namespace = "http://www.evritro.com/OutputManagement/Policy")]
        public RuleViolations RuleViolations { get; set; }
    }
}
