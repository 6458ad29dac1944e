/*
 * Loads user layouts from a folder of XML files. Each file is deserialized with
 * DataContractSerializer into a CustomVideoLayout and given the next free user-defined layout
 * type. Refresh does all the reading and replaces the whole list at the end, and
 * UserDefinedLayouts returns the last list read. A call does nothing when the folder is missing,
 * or when it is not forced and the folder's last write time is no newer than the last read.
 */
using AppAndDevice;
using AppCommon.ViewModels.Decoder;
using AppCommon.ViewModels.Source;
using QUALETRO.Types.Decoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace AppWindows
{
    /// <summary>
    /// Reads the user-defined decoder layouts: one XML file of panels per layout in the Layouts folder
    /// of the local data files, offered as Layout_UserDefined_First and on, in file name order.
    /// </summary>
    public class CustomLayoutLoader : CustomLayoutLoaderBase
    {
        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private readonly string folder;
        private List<UserLayout> layouts = new List<UserLayout>();
        private DateTime lastRead = DateTime.MinValue;

        public CustomLayoutLoader(string folder)
        {
            this.folder = folder;
        }

        public override IEnumerable<UserLayout> UserDefinedLayouts => layouts;

        public override void Refresh(bool force)
        {
            if (!Directory.Exists(folder) || (!force && Directory.GetLastWriteTimeUtc(folder) <= lastRead))
            {
                return;
            }

            // The read time is taken before the files are opened, so a change made while they are
            // read gets a later write time and is picked up by the next Refresh.
            lastRead = DateTime.UtcNow;
            var serializer = new DataContractSerializer(typeof(CustomVideoLayout));
            var read = new List<UserLayout>();
            foreach (var file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                // The type comes from the count of layouts read so far, so a skipped file uses no
                // type. Example: with files a, b and c where b fails, a gets
                // Layout_UserDefined_First and c gets the next type.
                var type = LayoutPanelType.Layout_UserDefined_First + read.Count;
                if (type > LayoutPanelType.Layout_UserDefined_Last)
                {
                    break;
                }

                try
                {
                    using (var stream = File.OpenRead(file))
                    {
                        read.Add(new UserLayout { Name = Path.GetFileNameWithoutExtension(file), LayoutType = type, CustomVideoLayout = (CustomVideoLayout)serializer.ReadObject(stream) });
                    }
                }
                catch (Exception e) when (e is IOException || e is SerializationException || e is UnauthorizedAccessException)
                {
                    Log.Warn(e, "Layout file skipped: " + file);
                }
            }

            // The new list replaces the old one in a single assignment, so readers of
            // UserDefinedLayouts see the old list or the complete new one, never a partial one.
            layouts = read;
        }
    }
}
