using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.PipelineSettings;

namespace QUALETRO.Types
{
    /// <summary>
    /// The modules of an encoder (captures, processors, streamers, recorders) or of a decoder
    /// (streams, decoders, panels, layouts, outputs) and how they are connected. Two pipelines are
    /// equal when they hold equal modules connected the same way.
    /// </summary>
    [DataContract, Serializable]
    [KnownType(nameof(GetKnownModuleTypes))]
    public class Pipeline : Extio3.Types.IDeepCloneable, IEquatable<Pipeline>
    {
        private List<IModule> modules = new List<IModule>();
        private List<ModuleConnection> connections = new List<ModuleConnection>();

        /// <summary>
        /// The modules of the pipeline. A module added to the list belongs to the pipeline from
        /// then on.
        /// </summary>
        [DataMember]
        public List<IModule> Modules
        {
            get
            {
                if (modules == null)
                {
                    modules = new List<IModule>();
                }
                foreach (Module module in modules.OfType<Module>())
                {
                    module.Pipeline = this;
                }
                return modules;
            }
            set
            {
                modules = value ?? new List<IModule>();
            }
        }

        /// <summary>
        /// The connections between the modules.
        /// </summary>
        [DataMember]
        public List<ModuleConnection> Connections
        {
            get { return connections ?? (connections = new List<ModuleConnection>()); }
            set { connections = value ?? new List<ModuleConnection>(); }
        }

        /// <summary>
        /// The port of the unit that a capture module (video, HDMI audio, analog audio or
        /// microphone) stands for, or -1 for any other module or null.
        /// </summary>
        /// <param name="module">The module.</param>
        public static int GetCapturePortIndex(IModule module)
        {
            return module is VideoCapture || IsAnAudioCaptureModule(module) ? module.PortIndex : -1;
        }

        /// <summary>
        /// True for a module that captures audio: HDMI audio, analog audio or microphone.
        /// </summary>
        /// <param name="module">The module.</param>
        public static bool IsAnAudioCaptureModule(IModule module)
        {
            return module is AudioCapture || module is AnalogAudioCapture || module is MicrophoneCapture;
        }

        /// <summary>
        /// Makes what <paramref name="from"/> produces feed <paramref name="to"/>. A module that is
        /// not in the pipeline yet is added to it; connecting twice changes nothing.
        /// </summary>
        public void Connect(IModule from, IModule to)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }
            if (to == null)
            {
                throw new ArgumentNullException(nameof(to));
            }
            if (from.ModuleID == to.ModuleID)
            {
                throw new ArgumentException("A module cannot feed itself.", nameof(to));
            }

            AddIfMissing(from);
            AddIfMissing(to);

            if (!Connections.Any(c => c.From == from.ModuleID && c.To == to.ModuleID))
            {
                Connections.Add(new ModuleConnection { From = from.ModuleID, To = to.ModuleID });
            }
        }

        /// <summary>
        /// Removes the connection from <paramref name="from"/> to <paramref name="to"/>, if any;
        /// both modules stay in the pipeline.
        /// </summary>
        public void Disconnect(IModule from, IModule to)
        {
            if (from == null || to == null)
            {
                return;
            }

            Connections.RemoveAll(c => c.From == from.ModuleID && c.To == to.ModuleID);
        }

        /// <summary>
        /// Removes every connection of the module and the module itself.
        /// </summary>
        public void DisconnectAndRemove(IModule module)
        {
            if (module == null)
            {
                return;
            }

            Connections.RemoveAll(c => c.From == module.ModuleID || c.To == module.ModuleID);
            int removed = Modules.RemoveAll(m => ReferenceEquals(m, module) || m.ModuleID == module.ModuleID);
            if (removed > 0 && module is Module owned && owned.Pipeline == this)
            {
                owned.Pipeline = null;
            }
        }

        /// <summary>
        /// Removes what is no longer of use: connections to modules that are not in the pipeline,
        /// then, as long as there are some, the modules that need an input and have none (e.g. an
        /// encoder without processor, a streamer without encoder, an output without layout) and
        /// those that need to feed something and feed nothing (e.g. a processor source without
        /// processor, a stream or decoder that nothing shows).
        /// </summary>
        public void Prune()
        {
            RemoveDanglingConnections();

            bool removed;
            do
            {
                removed = false;
                foreach (Module module in Modules.OfType<Module>().ToList())
                {
                    if ((module.RequiresInput && !HasIns(module)) || (module.RequiresOutput && !HasOuts(module)))
                    {
                        DisconnectAndRemove(module);
                        removed = true;
                    }
                }
            }
            while (removed);
        }

        /// <summary>
        /// Checks the pipeline: module IDs are unique, every connection joins two modules of the
        /// pipeline and no module is fed by more modules than it takes.
        /// </summary>
        /// <exception cref="InvalidOperationException">The pipeline breaks one of these rules.</exception>
        public void Validate()
        {
            var ids = new HashSet<Guid>();
            foreach (IModule module in Modules)
            {
                if (!ids.Add(module.ModuleID))
                {
                    throw new InvalidOperationException($"The pipeline holds the module ID {module.ModuleID} twice.");
                }
            }

            foreach (ModuleConnection connection in Connections)
            {
                if (!ids.Contains(connection.From) || !ids.Contains(connection.To))
                {
                    throw new InvalidOperationException($"The connection from {connection.From} to {connection.To} joins a module that is not in the pipeline.");
                }
            }

            foreach (Module module in Modules.OfType<Module>())
            {
                int inputs = Connections.Count(c => c.To == module.ModuleID);
                if (inputs > module.MaxInputs)
                {
                    throw new InvalidOperationException($"{module} is fed by {inputs} modules; it takes {module.MaxInputs}.");
                }
            }
        }

        /// <summary>
        /// Returns a copy of the pipeline, its modules and connections, that shares nothing with it.
        /// </summary>
        public virtual object DeepClone()
        {
            return DataContractValue.Clone(this);
        }

        /// <inheritdoc/>
        public bool Equals(Pipeline other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null || other.Modules.Count != Modules.Count)
            {
                return false;
            }

            foreach (IModule module in Modules)
            {
                IModule otherModule = other.Find(module.ModuleID);
                if (otherModule == null || !module.Equals(otherModule))
                {
                    return false;
                }
            }

            var links = new HashSet<Tuple<Guid, Guid>>(Connections.Select(c => Tuple.Create(c.From, c.To)));
            return links.SetEquals(other.Connections.Select(c => Tuple.Create(c.From, c.To)));
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Pipeline);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Modules.Count ^ (Connections.Count << 16);
        }

        /// <summary>
        /// The modules that feed <paramref name="module"/>, in the order they were connected.
        /// </summary>
        internal List<IModule> GetIns(IModule module)
        {
            return Connections.Where(c => c.To == module.ModuleID).Select(c => Find(c.From)).Where(m => m != null).ToList();
        }

        /// <summary>
        /// The modules <paramref name="module"/> feeds, in the order they were connected.
        /// </summary>
        internal List<IModule> GetOuts(IModule module)
        {
            return Connections.Where(c => c.From == module.ModuleID).Select(c => Find(c.To)).Where(m => m != null).ToList();
        }

        /// <summary>
        /// Every concrete module type, so that a pipeline travels and copies with any of them.
        /// </summary>
        private static IEnumerable<Type> GetKnownModuleTypes()
        {
            return new[]
            {
                typeof(VideoCapture), typeof(AudioCapture), typeof(AnalogAudioCapture), typeof(MicrophoneCapture),
                typeof(AnalogAudioOutput), typeof(AVProcessor), typeof(VideoProcessorSource), typeof(AudioProcessorSource),
                typeof(Encoder), typeof(Recorder),
                typeof(Streamer<HLSSettings>), typeof(Streamer<SRTSettings>), typeof(Streamer<MPEG2TSSettings>),
                typeof(Streamer<RTSPSettings>), typeof(Streamer<RTPSettings>), typeof(Streamer<RTMPSettings>),
                typeof(Decoder.Decoder), typeof(VideoPanel), typeof(VideoLayout), typeof(LocalVideoOut), typeof(LocalAudioOut),
                typeof(NetReceiver<NetReceiverSettingsSRT>), typeof(NetReceiver<NetReceiverSettingsRTSP>),
                typeof(NetReceiver<NetReceiverSettingsRTP>), typeof(NetReceiver<NetReceiverSettingsMP2TS>),
                typeof(FileReader<FileSettingsUSB>), typeof(FileReader<FileSettingsLocalStorage>),
                typeof(GlobalSettingsModule),
            };
        }

        private IModule Find(Guid moduleID)
        {
            return Modules.FirstOrDefault(m => m.ModuleID == moduleID);
        }

        private bool HasIns(IModule module)
        {
            return Connections.Any(c => c.To == module.ModuleID);
        }

        private bool HasOuts(IModule module)
        {
            return Connections.Any(c => c.From == module.ModuleID);
        }

        private void AddIfMissing(IModule module)
        {
            if (!Modules.Any(m => ReferenceEquals(m, module) || m.ModuleID == module.ModuleID))
            {
                Modules.Add(module);
                if (module is Module owned)
                {
                    owned.Pipeline = this;
                }
            }
        }

        private void RemoveDanglingConnections()
        {
            var ids = new HashSet<Guid>(Modules.Select(m => m.ModuleID));
            Connections.RemoveAll(c => !ids.Contains(c.From) || !ids.Contains(c.To));
        }
    }
}
