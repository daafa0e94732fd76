/*
 * Registers DbContext as the type the container supplies for IDbContext when BuildContainer runs.
 */
namespace Ellano.Platform
{
    using Ellano.Data;
    using Ellano.Data.DbProviders.MsSqlDbProvider;
    using Ellano.Dependency;

    class DataDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IEllanoContainer container)
        {
            container.RegisterType<IDbContext, DbContext>();
        }
    }
}
