/// <summary>
/// What the children of a catalog category are: more categories, products (armaments) or nothing.
/// </summary>
public enum CatalogElementType
{
    NONE,
    Category,
    Armament
}
