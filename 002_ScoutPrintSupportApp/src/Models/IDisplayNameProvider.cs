/*
 * Turns a name, optionally scoped by a feature name, into display text.
 */
namespace ScoutPrintSupportApp.Models
{
    public interface IDisplayNameProvider
    {
        string GetDisplayName(string name, string featureName = null);
    }
}
