namespace EdidParser
{
    /// <summary>Family of a video timing record.</summary>
    public enum EVidParamType : uint
    {
        /// <summary>The record holds no valid timing.</summary>
        VIDPARAM_TYPE_NOTVALID = 0,

        /// <summary>A timing given value by value (see <see cref="VidParamTimingGeneric"/>).</summary>
        VIDPARAM_TYPE_GENERIC = 1,
    }

    /// <summary>
    /// One video timing as a flat record: sizes and porches in pixels or lines, clock and rates in
    /// hertz, and flags stored as 1 (set) or 0 (clear).
    /// </summary>
    public struct SVidParamGenericData
    {
        public EVidParamType EType;
        public uint UiHActive;
        public uint UiVActive;
        public uint UiPixelClock_Hz;
        public uint UiHRate_Hz;
        public uint UiVRate_Hz;
        public uint UiHFPorch;
        public uint UiHSync;
        public uint UiHBPorch;
        public uint UiVFPorch;
        public uint UiVSync;
        public uint UiVBPorch;
        public uint BHorizontalSyncPositive;
        public uint BVerticalSyncPositive;
        public uint BInterlaced;
        public uint BBottomFieldFirst;
        public uint B420ColorSpace;
        public uint B3D;
        public uint UiReserved1;
    }

    /// <summary>
    /// A video timing: active size, pixel clock, rates, porches, sync widths and polarities.
    /// </summary>
    public abstract class VidParamTiming
    {
        /// <summary>Resets every value and marks the timing as not valid.</summary>
        public abstract void ClearData();

        public abstract uint GetHorizontalActive();
        public abstract uint GetVerticalActive();
        public abstract bool IsInterlaced();
        public abstract bool Is420ColorSpace();
        public abstract bool Is3D();
        public abstract uint GetPixelClockInHz();
        public abstract uint GetPixelClockInKiloHz();
        public abstract uint GetHorizontalRateInHz();
        public abstract uint GetHorizontalRateInKiloHz();
        public abstract uint GetHorizontalFrontPorch();
        public abstract uint GetHorizontalSync();
        public abstract uint GetHorizontalBackPorch();
        public abstract uint GetHorizontalOverscan();
        public abstract bool IsHorizontalPolarityPositive();
        public abstract uint GetVerticalRateInHz();
        public abstract uint GetVerticalFrontPorch();
        public abstract uint GetVerticalSync();
        public abstract uint GetVerticalBackPorch();
        public abstract bool IsVerticalPolarityPositive();
        public abstract uint GetVerticalOverscan();
        public abstract EVidParamType GetVideoFamilyType();

        public abstract void SetHorizontalActive(uint uiHorizontalActive);
        public abstract void SetVerticalActive(uint uiVerticalActive);
        public abstract void SetPixelClockInHz(uint uiPixelClockHz);
        public abstract void SetPixelClockInKiloHz(uint uiPixelClockKiloHz);
        public abstract void SetHorizontalRateInHz(uint uiHRefreshRateHz);
        public abstract void SetHorizontalRateInKiloHz(uint uiHRefreshRateKiloHz);
        public abstract void SetHorizontalFrontPorch(uint uiHFrontPorch);
        public abstract void SetHorizontalSync(uint uiHSync);
        public abstract void SetHorizontalBackPorch(uint uiHBackPorch);
        public abstract void SetHorizontalPolarityPositive(bool bHPolarityPositive);
        public abstract void SetVerticalRateInHz(uint uiVerticalRefresh);
        public abstract void SetVerticalFrontPorch(uint uiVFrontPorch);
        public abstract void SetVerticalSync(uint uiVSync);
        public abstract void SetVerticalBackPorch(uint uiVBackPorch);
        public abstract void SetVerticalPolarityPositive(bool bVPolarityPositive);
        public abstract void SetInterlaced(bool bInterlaced);
        public abstract void Set420ColorSpace(bool b420ColorSpace);
        public abstract void Set3D(bool b3D);
        public abstract void SetVideoFamilyType(EVidParamType eVidParamType);
    }
}
