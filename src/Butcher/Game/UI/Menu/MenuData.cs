/*
 * Holds two flags and a hideout name, with no behaviour; the name defaults to empty.
 */
namespace Butcher.Game.UI.Menu
{
	public class MenuData
	{
		public bool showLevelBrowser;
		public string browserHideoutName = string.Empty;
		public bool isInGame;
	}
}
