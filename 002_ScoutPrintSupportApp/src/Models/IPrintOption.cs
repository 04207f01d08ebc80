/*
 * One selectable choice, with an internal name and a display name.
 */
namespace ScoutPrintSupportApp.Models
{
    public interface IPrintOption
    {
        string Name { get; }

        string DisplayName { get; }
    }
}
