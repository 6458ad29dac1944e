/*
 * Holds the stream and decoder that give a layout its sound and keeps the decoding pipeline in
 * step with them. UpdateStream is the entry point. It decides whether the item or the credentials
 * really changed, finds or creates the stream module, creates a decoder, and hands both to
 * SetSource. SetSource unhooks the previous decoder from the outputs' audio and lets the layout
 * wire the new one. Afterwards the pipeline is pruned, pruned audio outputs are dropped from the
 * layout, and the pipeline is validated.
 */
namespace AppCommon.ViewModels.Decoder
{
    using System;
    using System.Linq;
    using AppCommon.ViewModels.Decoder.Extensions;
    using AppCommon.ViewModels.Utils;
    using QUALETRO.Types;
    using QUALETRO.Types.Decoder;
    using QUALETRO.Types.Decoder.Extensions;
    using KVMClient;

    /// <summary>
    /// The audio of a layout: the stream whose sound its outputs play, through an audio decoder
    /// that feeds the layout's audio outputs.
    /// </summary>
    public class AudioSourceViewModel : ObservableObject, ISourceViewModel
    {
        private readonly Sv2DecodingViewModel sv2DecodingViewModel;
        private readonly LayoutViewModel layout;
        private Decoder audioDecoder;
        private IModule audioStream;

        public AudioSourceViewModel(Sv2DecodingViewModel sv2DecodingViewModel, LayoutViewModel layout)
        {
            this.sv2DecodingViewModel = sv2DecodingViewModel;
            this.layout = layout;
        }

        public Decoder AudioDecoder
        {
            get { return audioDecoder; }
            set
            {
                if (audioDecoder != value)
                {
                    audioDecoder = value;
                    SignalPropertyChanged(nameof(AudioDecoder));
                }
            }
        }

        public IModule AudioStream
        {
            get { return audioStream; }
            set
            {
                if (audioStream != value)
                {
                    audioStream = value;
                    SignalPropertyChanged(nameof(AudioStream));
                    SignalPropertyChanged(nameof(StreamItem));
                }
            }
        }

        #region ISourceViewModel

        public ISv2DecStreamItemViewModel StreamItem
        {
            // A new item is made on every read, so callers compare items with the item's
            // DefaultComparer rather than by reference.
            get { return AudioStream?.NewStreamItem(); }
        }

        public Credentials Credentials { get; set; }

        public bool IsCredentialsDirty { get; set; }

        public void SignalSourceChanged()
        {
            SignalPropertyChanged(nameof(AudioStream));
            SignalPropertyChanged(nameof(StreamItem));
            SignalPropertyChanged(nameof(AudioDecoder));
        }

        /// <summary>
        /// Takes the stream and decoder as the layout's audio; the layout then connects the decoder
        /// to its audio outputs.
        /// </summary>
        public void SetSource(IModule stream, Decoder decoder, PipelineBuilder pipelineBuilder)
        {
            // The previous decoder is unhooked from every output first, even when the new source
            // is empty; the modules left over are pruned later by UpdateStream.
            if (audioDecoder != null)
            {
                foreach (OutputViewModel output in layout.Outputs.Where(o => o.AudioOut != null))
                {
                    pipelineBuilder.Disconnect(audioDecoder, output.AudioOut);
                }
            }

            if (stream != null && decoder != null)
            {
                AudioStream = stream;
                AudioDecoder = decoder;
                layout.DefineAudioOut(pipelineBuilder);
                layout.ReconnectAudio(pipelineBuilder);
            }
            else
            {
                AudioDecoder = null;
                AudioStream = null;
            }
        }

        /// <summary>
        /// Plays the sound of the stream item (a null item removes the audio). The stream module is
        /// shared with a panel showing the same stream, otherwise a new stream and decoder are
        /// created; modules no longer used are pruned.
        /// </summary>
        public void UpdateStream(ISv2DecStreamItemViewModel streamItemViewModel)
        {
            ISv2DecStreamItemViewModel currentStreamItem = StreamItem;
            System.Collections.IEqualityComparer comparer = streamItemViewModel?.DefaultComparer ?? currentStreamItem?.DefaultComparer;
            // When both items are null, the comparer is null and no update happens. When only one
            // is null, the other's comparer is used and Equals gives false, so the audio is set or
            // removed.
            bool updateStream = !(comparer?.Equals(currentStreamItem, streamItemViewModel) ?? true);

            if (this.DetectNewCredentials(streamItemViewModel))
            {
                IsCredentialsDirty = true;
                updateStream = true;
            }

            if (!updateStream)
            {
                return;
            }

            this.UpdateCredentials(streamItemViewModel);

            PipelineBuilder pipelineBuilder = sv2DecodingViewModel.PipelineBuilder;
            Decoder decoder = null;
            IModule stream = null;

            if (streamItemViewModel != null)
            {
                // A stream already in the pipeline with the same PrettyUri, such as one a video
                // panel decodes, is reused; a new decoder is always created for the audio.
                stream = pipelineBuilder.FirstOrDefault(p => (p is IStreamContent) && ((IStreamContent)p).PrettyUri == streamItemViewModel.PrettyUri)
                         ?? pipelineBuilder.Create(streamItemViewModel);
                decoder = pipelineBuilder.Create(new DecoderSettings()) as Decoder;
                pipelineBuilder.Connect(stream, decoder);
            }

            SetSource(stream, decoder, pipelineBuilder);

            // Pruning must follow SetSource, once the old decoder is disconnected, so that it can
            // remove the old modules. The layout then drops its pruned audio outputs, and
            // validation runs last on the final pipeline.
            pipelineBuilder.Prune();
            layout.RemovePrunedAudioOut(pipelineBuilder);
            pipelineBuilder.Validate();

            SignalSourceChanged();
            sv2DecodingViewModel.Owner.UpdateIsDirty();
        }

        #endregion ISourceViewModel
    }
}
