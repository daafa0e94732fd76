/*
 * Registers ThemeManager as the IThemeManager implementation, so the container resolves that
 * interface to it.
 */
using Ellano.Dependency;
using Ellano.Platform.Themes.Managers;
namespace Galmelio.Platform.Forms
{
    internal class ThemeDependecyProvider : IDependencyProvider
    {
        public void BuildContainer(IEllanoContainer container)
        {
            container.RegisterType<IThemeManager, ThemeManager>();
        }
    }
}
