using System.Xml;

namespace PrinterPreferenceCli
{
    internal static class XmlDocQName
    {
        public static string GetUri(XmlDocument xmlDoc, string QName)
        {
            var index = QName.IndexOf(":", System.StringComparison.Ordinal);

            // With no colon the prefix is empty, which resolves to the root element's default
            // namespace. Only declarations on the root element are searched.
            var prefix = index == -1 ? "" : QName.Substring(0, index);

            return xmlDoc.DocumentElement.GetNamespaceOfPrefix(prefix);
        }

        public static string GetLocalName(string QName)
        {
            var index = QName.IndexOf(":", System.StringComparison.Ordinal);

            // With no colon the index is -1, so the whole name is returned.
            return QName.Substring(index + 1);
        }

        public static string GetQName(XmlDocument xmlDoc, string URI, string localName)
        {
            var prefix = xmlDoc.DocumentElement.GetPrefixOfNamespace(URI);

            // If the namespace is not declared on the root element (GetPrefixOfNamespace then gives
            // ""), or is its default namespace, the bare local name is returned.
            if (string.IsNullOrEmpty(prefix))
                return localName;

            return prefix + ":" + localName;
        }
    }
}
