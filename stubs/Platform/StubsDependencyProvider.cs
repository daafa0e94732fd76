// Registers the stand-ins of the platform modules that this back end doesn't hold (see the other files here).
using Ellano.Dependency;
using Ellano.Platform.Analytics.Managers;
using Ellano.Platform.Apps.Managers;
using Ellano.Platform.Forms.Managers;
using Ellano.Platform.Integrations.Managers;

namespace Ellano.Platform
{
    class StubsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IEllanoContainer container)
        {
            container.RegisterType<IReportManager, ReportManager>();
            container.RegisterType<IFormManager, FormManager>();
            container.RegisterType<IDocTypeManager, DocTypeManager>();
            container.RegisterType<IAppManager, AppManager>();
            container.RegisterType<IIntegratorManager, IntegratorManager>();
            container.RegisterType<IProviderManager, ProviderManager>();
            container.RegisterType<ISourceManager, SourceManager>();
        }
    }
}
