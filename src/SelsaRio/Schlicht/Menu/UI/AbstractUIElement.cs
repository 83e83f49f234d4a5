/*
 * Menu entry carrying a mode value of type T that its group returns when it is chosen.
 */
namespace SelsaRio.Schlicht.Menu.UI
{
    public abstract class AbstractUIElement<T> : BaseUIElement
    {
        public T ChooseableMode;
    }
}
