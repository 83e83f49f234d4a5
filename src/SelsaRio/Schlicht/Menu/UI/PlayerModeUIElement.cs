/*
 * Menu entry carrying a PlayerMode for a PlayerModeGroup to return.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    public class PlayerModeUIElement : AbstractUIElement<PlayerMode>
    {
    }
}
