/*
 * Keyword enums for URI security and authentication support, plus a separate three-value user
 * authentication mode; all use default ordinals from zero.
 */
namespace ElteLix.IppCore
{
    public enum UriSecuritySupportedKeyword
    {
        None,
        Ssl3,
        Tls
    }

    public enum UriAuthenticationSupportedKeyword
    {
        None,
        RequestingUserName,
        Basic,
        Digest,
        Certificate,
        Negotiate,
        Oauth
    }

    public enum UserAuthenciationMode
    {
        None,
        Basic,
        UrlEmbedded
    }
}
