using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using AppCommon.ViewModels.Utils;
using AppCommon.ViewModels.Source;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Extensions;

namespace AppCommon.ViewModels.Decoder
{
    /// <summary>
    /// Maps layout types to panel rectangles and back. System layouts live in a fixed table, and
    /// user layouts are matched through the container.
    /// </summary>
    public static class Sv2DecLayoutPanelTypeExtensions
    {
        /// <summary>
        /// Coordinates are fractions of the screen from 0 to 1. Each rectangle is paired with a
        /// z-order, where 0 is the base panel and 1 is the inset of a picture-in-picture. List
        /// order is panel order, and reverse lookup compares that order.
        /// </summary>
        static readonly Dictionary<LayoutPanelType, IEnumerable<Tuple<RectangleDouble, int>>> RectangleStore = new Dictionary
            <LayoutPanelType, IEnumerable<Tuple<RectangleDouble, int>>>
        {
            {
                LayoutPanelType.Layout_1P_1x1, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_4P_2x2, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 0.5, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Right = 1, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Top = 0.5, Right = 0.5, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Top = 0.5, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_2P_1x2, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 0.5, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_3P_1x3, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 0.33, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.33, Right = 0.66, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.66, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_4P_1x4, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 0.25, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.25, Right = 0.5, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Right = 0.75, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.75, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_2P_2x1, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Top = 0.5, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_3P_1top_1x2bottom, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Top = 0.5, Right = 0.5, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Top = 0.5, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_3P_1x2top_1bottom, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 0.5, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.5, Right = 1, Bottom = 0.5}, 0),
                    Tuple.Create(new RectangleDouble {Top = 0.5, Right = 1, Bottom = 1}, 0),
                }
            },
            {
                LayoutPanelType.Layout_2P_pip_TopLeft, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.05, Top = 0.05, Right = 0.3, Bottom = 0.3}, 1),
                }
            },
            {
                LayoutPanelType.Layout_2P_pip_TopRight, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.7, Top = 0.05, Right = 0.95, Bottom = 0.3}, 1),
                }
            },
            {
                LayoutPanelType.Layout_2P_pip_BottomLeft, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.05, Top = 0.7, Right = 0.3, Bottom = 0.95}, 1),
                }
            },
            {
                LayoutPanelType.Layout_2P_pip_BottomRight, new List<Tuple<RectangleDouble, Int32>>
                {
                    Tuple.Create(new RectangleDouble {Right = 1, Bottom = 1}, 0),
                    Tuple.Create(new RectangleDouble {Left = 0.7, Top = 0.7, Right = 0.95, Bottom = 0.95}, 1),
                }
            },
        };

        /// <summary>
        /// Retrieve the corresponding IEnumerable of rectangles describing the LayoutPanelType
        /// </summary>
        /// <param name="value">A LayoutPanelType to translate into an IEnumerable of panel rectangles</param>
        /// <returns>An IEnumerable of rectangles or null</returns>
        public static IEnumerable<Tuple<RectangleDouble, Int32>> ToRectanglesInfo(this LayoutPanelType value)
        {
            // Clones each table rectangle so callers cannot change the shared static entries.
            // Unknown or custom types give null, not an empty list.
            IEnumerable<Tuple<RectangleDouble, Int32>> result;

            //try to find a predefined panellayout type
            if (RectangleStore.TryGetValue(value, out result))
            {
                // The copy is made eagerly here, so later changes to the returned list or its
                // rectangles never reach the table.
                var ret = new List<Tuple<RectangleDouble, Int32>>();

                //return a deep clone, so that rectangles are not modified inadvertently
                foreach (var i in result)
                {
                    // Only the rectangle is cloned. The z-order is an int and is copied by value.
                    ret.Add(
                        Tuple.Create(
                            i.Item1.DeepCloneInferred(),
                            i.Item2));
                }

                // A panel's position in the list matches its position in the table.
                // ToLayoutPanelType relies on that order.
                return ret;
            }

            //couldn't find a predefined panellayout type
            return null;
        }

        /// <summary>
        /// Retrieve the corresponding IEnumerable of rectangles describing the LayoutPanelType
        /// </summary>
        /// <param name="value">A LayoutPanelType to translate into an IEnumerable of panel rectangles</param>
        /// <returns>An IEnumerable of rectangles or null</returns>
        public static IEnumerable<RectangleDouble> ToRectangles(this LayoutPanelType value)
        {
            // Unlike ToRectanglesInfo, this returns a lazy query. Every enumeration makes fresh
            // clones, so edits made during one pass are lost on the next.
            IEnumerable<Tuple<RectangleDouble, Int32>> result;

            //try to find a predefined panellayout type
            if (RectangleStore.TryGetValue(value, out result))
            {
                //return a deep clone, so that rectangles are not modified inadvertently
                return result.Select(p => p.Item1.DeepCloneInferred());
            }

            //couldn't find a predefined panellayout type
            return null;
        }

        /// <summary>
        /// Gets the corresponding LayoutPanelType enum for an IEnumerable of panel rectangles collection
        /// </summary>
        /// <param name="rectangles">An IEnumerable of panel rectangles</param>
        /// <returns>A LayoutPanelType enum if found, LayoutPanelType.Layout_Unknown if not found.</returns>
        public static LayoutPanelType ToLayoutPanelType(this IEnumerable<Tuple<RectangleDouble, Int32>> rectangles)
        {
            // attempt to lookup matching layout type in system defined layouts
            var ret = (from kvp in RectangleStore
                where rectangles.SequenceEqual(kvp.Value)
                select kvp.Key).FirstOrDefault();

            //couldn't find a predefined panellayout type, assume it's custom
            if (ret == LayoutPanelType.Layout_None && rectangles.Count() > 0)
            {
                // Any non-empty set that matches no system layout starts as Layout_Custom. An
                // empty set stays Layout_Unknown, and the user-defined layouts are not searched
                // for it. The match is order-sensitive, so the same panels in another order count
                // as a different layout. The comparison also uses tuple equality on rectangle and
                // z-order, so table values such as 0.33 must match exactly, with no tolerance.
                ret = LayoutPanelType.Layout_Custom;

                // couldn't match system defined, let's try to match user defined layouts
                foreach (var userLayout in IoCContainer.Container.Resolve<CustomLayoutLoaderBase>().UserDefinedLayouts)
                {
                    // User panels are projected to (LayoutRect, ZOrder) so that they compare the
                    // same way as the system table entries.
                    if (userLayout.CustomVideoLayout.PanelsSettings
                        .Select(p => Tuple.Create(p.LayoutRect, p.ZOrder))
                        .SequenceEqual(rectangles))
                    {
                        // match custom layout
                        ret = userLayout.LayoutType;
                        // The first matching user layout wins. If two user layouts have the same
                        // rectangles, the later one is never reported.
                        break;
                    }
                }
            }

            // if it wasn't a system defined layout or user layout, it's custom
            return ret;
        }
    }
}
