/*
 * The infrastructure task pool holds a single instance.
 */
namespace Carbon.Core.Pooling
{
    public static class PooledTaskConstants
    {
        public const int kInfrastructureTaskPoolSize = 1;
    }

}
