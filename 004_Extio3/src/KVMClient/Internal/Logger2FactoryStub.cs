/*
 * Creates a new Logger2Stub for the given declaring file path on each request.
 */
namespace KVMClient.Internal
{
    internal sealed class Logger2FactoryStub : ILogger2Factory
    {
        public ILogger2 GetLogger2(string declaringFilePath)
        {
            return new Logger2Stub(declaringFilePath);
        }
    }
}
