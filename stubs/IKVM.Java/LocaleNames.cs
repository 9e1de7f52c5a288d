// Stand-in for IKVM's sun.util.resources.de.LocaleNames_de. IKVM needed it created once so that its
// German locale names were loaded; .NET holds its own locale data, so creating it does nothing.
namespace sun.util.resources.de
{
	public class LocaleNames_de
	{
	}
}
