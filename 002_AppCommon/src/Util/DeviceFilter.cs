/*
 * Decides whether a device tile passes the user's filters. It first does a case-insensitive
 * substring match on the friendly name, then checks the tile against a set of accessibility values
 * to hide. The set is kept free of duplicates, which the count-based activity test relies on.
 */
using AppCommon.ViewModels;
using System;
using System.Collections.Generic;

namespace AppCommon.Util
{
    public class DeviceFilter
    {
        /// <summary>
        /// An item passes only if its accessibility is absent from this list; an empty list hides
        /// nothing on accessibility.
        /// </summary>
        private readonly List<Accessibility> accessibilityFilters = new List<Accessibility>();

        public DeviceFilter()
        {
            this.NameFilter = string.Empty;
        }

        public string NameFilter { get; set; } // Text as entered from the user

        public bool IsNameFilterActive => !string.IsNullOrWhiteSpace(this.NameFilter); // only active if filter is filled with a search strings

        /// <summary>
        /// True only when some but not every value is listed; e.g. if the enum had four names, one
        /// to three entries. It compares counts, so it relies on AddAccessibilityFilter rejecting
        /// duplicates.
        /// </summary>
        public bool IsAccessibilityFilterActive => (this.accessibilityFilters.Count > 0) && (this.accessibilityFilters.Count != Enum.GetNames(typeof(Accessibility)).Length); //at least ONE, and not all all...

        public void AddAccessibilityFilter(Accessibility accessibility)
        {
            if (!this.accessibilityFilters.Contains(accessibility))
            {
                this.accessibilityFilters.Add(accessibility);
            }
        }

        public void RemoveAccessibilityFilter(Accessibility accessibility)
        {
            this.accessibilityFilters.Remove(accessibility);
        }

        public void RemoveAllAccessibilityFilter()
        {
            this.accessibilityFilters.Clear();
        }

        public void AddAllAccessibilityFilter()
        {
            foreach (Accessibility accessibility in Enum.GetValues(typeof(Accessibility)))
            {
                this.AddAccessibilityFilter(accessibility);
            }
        }

        public bool IsItemVisibleThroughFilter(object item)
        {
            if (item is DeviceTileViewModel deviceTileViewModel)
            {
                bool isVisible = true;

                if (this.IsNameFilterActive)
                {
                    // The filter text is not trimmed: " rx" matches only names containing that
                    // leading space, while "rx" matches "Lab-RX-01".
                    isVisible = deviceTileViewModel.CommonDeviceProperties.FriendlyName.IndexOf(this.NameFilter, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (isVisible)
                {
                    isVisible = !this.accessibilityFilters.Contains(deviceTileViewModel.CommonDeviceProperties.Accessibility);
                }
                return isVisible;
            }
            // Items of any other type never pass.
            return false;
        }
    }
}
