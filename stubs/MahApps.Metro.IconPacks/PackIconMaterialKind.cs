// Replacement for the MahApps.Metro.IconPacks package (not served here): the one enum AccompanyPC uses.
// CardViewType1's Icon property names no member, so only the enum's zero value is here.
namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None
    }
}
