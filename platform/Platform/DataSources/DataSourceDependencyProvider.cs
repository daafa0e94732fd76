/*
 * Maps the data-list and data-api manager interfaces to their concrete classes in the container
 * passed to BuildContainer.
 */
using Ellano.Dependency;
using Ellano.Platform.DataSources.Managers;

namespace Ellano.Platform.DataSources
{
    class DataSourceDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IEllanoContainer container)
        {
            container.RegisterType<IDataListManager, DataListManager>();
            container.RegisterType<IDataApiManager, DataApiManager>();
        }
    }
}
