namespace AppCommon.ViewModels.Decoder
{
    using QUALETRO.Types;
    using KVMClient;

    /// <summary>Represents an input stream source</summary>
    public interface ISourceViewModel
    {
        /// <summary>Gets or sets a value indicating whether credentials have to be re-entered</summary>
        bool IsCredentialsDirty { get; set; }

        /// <summary>Gets or sets the credentials for a source</summary>
        Credentials Credentials { get; set; }

        /// <summary>Gets the stream item view model currently in use</summary>
        ISv2DecStreamItemViewModel StreamItem { get; }

        /// <summary>Set the given source as bound</summary>
        /// <param name="stream">Source to use to update this object</param>
        /// <param name="decoder">Decoder to update</param>
        /// <param name="pipelineBuilder">Pipeline builder to response to pipeline updates after setting sources.</param>
        void SetSource(IModule stream, QUALETRO.Types.Decoder.Decoder decoder, AppCommon.ViewModels.Utils.PipelineBuilder pipelineBuilder);

        /// <summary>Signal that the source have changed</summary>
        void SignalSourceChanged();

        /// <summary>Synchronize settings in this source with relevant settings from the specified stream item.</summary>
        /// <param name="streamItemViewModel">Stream item with information on the source to synchronize to</param>
        void UpdateStream(ISv2DecStreamItemViewModel streamItemViewModel);
    }
}
