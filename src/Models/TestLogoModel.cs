/*
 * Holds a name and logo string pair, both set by the constructor.
 */
namespace VirtualCard.Models;

public class TestLogoClass
{
    public string Name;
    public string Logo;

    public TestLogoClass(string name, string logo)
    {
        Name = name;
        Logo = logo;
    }
}
