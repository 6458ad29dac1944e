/*
 * Wraps one SVidParamGenericData record as a VidParamTiming, and every getter and setter override
 * reads or writes a single field of that record. Flag fields are stored as integers and converted
 * to and from bool. Kilohertz accessors scale the stored hertz values by 1000, and the overscan
 * queries report zero or false without consulting the record. ClearData resets the record to an
 * empty, not-valid state.
 */
using System;

namespace EdidParser
{
    public class VidParamTimingGeneric : VidParamTiming
    {
        /// <summary>
        /// Backing record shared by all the accessors below.
        /// </summary>
        private SVidParamGenericData m_oVideoParamData;

        public VidParamTimingGeneric()
        {
            m_oVideoParamData = new SVidParamGenericData();
            // A default-built instance starts zeroed, with its type set to VIDPARAM_TYPE_NOTVALID.
            ClearData();
        }

        /// <summary>
        /// Takes the caller's record as it stands and does not call ClearData, so its values are
        /// kept.
        /// </summary>
        public VidParamTimingGeneric(ref SVidParamGenericData roVidParam)
        {
            m_oVideoParamData = roVidParam;
        }

        ~VidParamTimingGeneric()
        {
            ClearData();
        }

        /// <summary>
        /// Zeroes every field, including UiReserved1, and marks the type not valid, so
        /// GetVideoFamilyType can tell a cleared record from a filled one.
        /// </summary>
        public override void ClearData()
        {
            m_oVideoParamData.B3D = 0;
            m_oVideoParamData.B420ColorSpace = 0;
            m_oVideoParamData.BBottomFieldFirst = 0;
            m_oVideoParamData.BHorizontalSyncPositive = 0;
            m_oVideoParamData.BInterlaced = 0;
            m_oVideoParamData.BVerticalSyncPositive = 0;
            m_oVideoParamData.EType = EVidParamType.VIDPARAM_TYPE_NOTVALID;
            m_oVideoParamData.UiHActive = 0;
            m_oVideoParamData.UiHBPorch = 0;
            m_oVideoParamData.UiHFPorch = 0;
            m_oVideoParamData.UiHRate_Hz = 0;
            m_oVideoParamData.UiHSync = 0;
            m_oVideoParamData.UiPixelClock_Hz = 0;
            m_oVideoParamData.UiReserved1 = 0;
            m_oVideoParamData.UiVActive = 0;
            m_oVideoParamData.UiVBPorch = 0;
            m_oVideoParamData.UiVFPorch = 0;
            m_oVideoParamData.UiVRate_Hz = 0;
            m_oVideoParamData.UiVSync = 0;
        }

        public override uint GetHorizontalActive()
        {
            return m_oVideoParamData.UiHActive;
        }

        public override uint GetVerticalActive()
        {
            return m_oVideoParamData.UiVActive;
        }

        /// <summary>
        /// Any non-zero flag reads as true, and the bool setters below store only 1 or 0.
        /// </summary>
        public override bool IsInterlaced()
        {
            return Convert.ToBoolean(m_oVideoParamData.BInterlaced);
        }

        public override bool Is420ColorSpace()
        {
            return Convert.ToBoolean(m_oVideoParamData.B420ColorSpace);
        }

        public override bool Is3D()
        {
            return Convert.ToBoolean(m_oVideoParamData.B3D);
        }

        public override uint GetPixelClockInHz()
        {
            return m_oVideoParamData.UiPixelClock_Hz;
        }

        /// <summary>
        /// Integer division truncates. 148500000 Hz gives 148500 kHz, but 74250500 Hz gives 74250
        /// kHz and drops the 500. A value set through SetPixelClockInKiloHz always reads back
        /// exactly.
        /// </summary>
        public override uint GetPixelClockInKiloHz()
        {
            return m_oVideoParamData.UiPixelClock_Hz / 1000;
        }

        public override uint GetHorizontalRateInHz()
        {
            return m_oVideoParamData.UiHRate_Hz;
        }

        /// <summary>
        /// Truncates the same way: 31469 Hz gives 31 kHz.
        /// </summary>
        public override uint GetHorizontalRateInKiloHz()
        {
            return m_oVideoParamData.UiHRate_Hz / 1000;
        }

        public override uint GetHorizontalFrontPorch()
        {
            return m_oVideoParamData.UiHFPorch;
        }

        public override uint GetHorizontalSync()
        {
            return m_oVideoParamData.UiHSync;
        }

        public override uint GetHorizontalBackPorch()
        {
            return m_oVideoParamData.UiHBPorch;
        }

        /// <summary>
        /// The record holds no overscan field, so this is fixed at 0, as is the vertical overscan.
        /// </summary>
        public override uint GetHorizontalOverscan()
        {
            return 0;
        }

        public override bool IsHorizontalPolarityPositive()
        {
            return Convert.ToBoolean(m_oVideoParamData.BHorizontalSyncPositive);
        }

        public override uint GetVerticalRateInHz()
        {
            return m_oVideoParamData.UiVRate_Hz;
        }

        public override uint GetVerticalFrontPorch()
        {
            return m_oVideoParamData.UiVFPorch;
        }

        public override uint GetVerticalSync()
        {
            return m_oVideoParamData.UiVSync;
        }

        public override uint GetVerticalBackPorch()
        {
            return m_oVideoParamData.UiVBPorch;
        }

        public override bool IsVerticalPolarityPositive()
        {
            return Convert.ToBoolean(m_oVideoParamData.BVerticalSyncPositive);
        }

        public override uint GetVerticalOverscan()
        {
            return 0;
        }

        /// <summary>
        /// Declared virtual rather than override, so derived classes can report overscan where this
        /// class cannot.
        /// </summary>
        public virtual bool IsOverscan()
        {
            return false;
        }

        /// <summary>
        /// Returns VIDPARAM_TYPE_NOTVALID after ClearData until SetVideoFamilyType assigns a type.
        /// </summary>
        public override EVidParamType GetVideoFamilyType()
        {
            return m_oVideoParamData.EType;
        }

        public override void SetHorizontalActive(uint uiHorizontalActive)
        {
            m_oVideoParamData.UiHActive = uiHorizontalActive;
        }

        public override void SetVerticalActive(uint uiVerticalActive)
        {
            m_oVideoParamData.UiVActive = uiVerticalActive;
        }

        public override void SetPixelClockInHz(uint uiPixelClockHz)
        {
            m_oVideoParamData.UiPixelClock_Hz = uiPixelClockHz;
        }

        public override void SetPixelClockInKiloHz(uint uiPixelClockKiloHz)
        {
            // Stored in hertz, so 148500 kHz becomes 148500000 Hz. Inputs above 4294967 kHz exceed
            // the uint range once multiplied by 1000.
            m_oVideoParamData.UiPixelClock_Hz = uiPixelClockKiloHz * 1000;
        }

        public override void SetHorizontalRateInHz(uint uiHRefreshRateHz)
        {
            m_oVideoParamData.UiHRate_Hz = uiHRefreshRateHz;
        }

        public override void SetHorizontalRateInKiloHz(uint uiHRefreshRateKiloHz)
        {
            // Same scaling as the pixel clock: 31 kHz is stored as 31000 Hz.
            m_oVideoParamData.UiHRate_Hz = uiHRefreshRateKiloHz * 1000;
        }

        public override void SetHorizontalFrontPorch(uint uiHFrontPorch)
        {
            m_oVideoParamData.UiHFPorch = uiHFrontPorch;
        }

        public override void SetHorizontalSync(uint uiHSync)
        {
            m_oVideoParamData.UiHSync = uiHSync;
        }

        public override void SetHorizontalBackPorch(uint uiHBackPorch)
        {
            m_oVideoParamData.UiHBPorch = uiHBackPorch;
        }

        public override void SetHorizontalPolarityPositive(bool bHPolarityPositive)
        {
            // True is stored as 1 and false as 0, matching how the getters read the flag back.
            m_oVideoParamData.BHorizontalSyncPositive = Convert.ToUInt32(bHPolarityPositive);
        }

        public override void SetVerticalRateInHz(uint uiVerticalRefresh)
        {
            m_oVideoParamData.UiVRate_Hz = uiVerticalRefresh;
        }

        public override void SetVerticalFrontPorch(uint uiVFrontPorch)
        {
            m_oVideoParamData.UiVFPorch = uiVFrontPorch;
        }

        public override void SetVerticalSync(uint uiVSync)
        {
            m_oVideoParamData.UiVSync = uiVSync;
        }

        public override void SetVerticalBackPorch(uint uiVBackPorch)
        {
            m_oVideoParamData.UiVBPorch = uiVBackPorch;
        }

        public override void SetVerticalPolarityPositive(bool bVPolarityPositive)
        {
            m_oVideoParamData.BVerticalSyncPositive = Convert.ToUInt32(bVPolarityPositive);
        }

        public override void SetInterlaced(bool bInterlaced)
        {
            m_oVideoParamData.BInterlaced = Convert.ToUInt32(bInterlaced);
        }

        public override void Set420ColorSpace(bool b420ColorSpace)
        {
            m_oVideoParamData.B420ColorSpace = Convert.ToUInt32(b420ColorSpace);
        }

        public override void Set3D(bool b3D)
        {
            m_oVideoParamData.B3D = Convert.ToUInt32(b3D);
        }

        public override void SetVideoFamilyType(EVidParamType eVidParamType)
        {
            m_oVideoParamData.EType = eVidParamType;
        }

        /// <summary>
        /// Exposes the record whole, including UiReserved1, which no other accessor reads or
        /// writes.
        /// </summary>
        public SVidParamGenericData GetData()
        {
            return (m_oVideoParamData);
        }
    }
}
