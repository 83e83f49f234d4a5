/*
 * Menu entry carrying a GameMode for a GameModeGroup to return.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    public class GameModeUIElement : AbstractUIElement<GameMode>
    {
    }
}
