using System.IO;

namespace AppCommon.Interfaces
{
    /// <summary>Interfacte for a bitmap loader</summary>
    public interface IBitmapLoader
    {
        /// <summary>Load a bitmap from a given memeory block</summary>
        /// <param name="memory">Memory byte array to read from to load the bitmap.</param>
        /// <returns>New bitmap object</returns>
        object LoadFromMemory(byte[] memory);

        /// <summary>Load bitmap from a given stream</summary>
        /// <param name="stream">Stream from which to read data from to load the bitmap.</param>
        /// <returns>New bitmap object</returns>
        object LoadFromMemory(Stream stream);
    }
}
