using System.Timers;
using Rain.Common;


using Newtonsoft.Json;
using Rain.Data;
using System.Windows;
using Rain.UI.Model;
using Rain.UI.Controls;
using Rain.UI.Buisness;
using System.Windows.Controls;
using Rain.Data.Lesson;
using System.Windows.Resources;
using RESTfulHelper;
using Rain.UI;
using Rain.Data.Conf;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 设备固件状态用于显示应用界面。
    /// </summary>
    public class BoardConfig
    {
        #region 字段。

        /// <summary>
        /// 设备显示笔按钮模式（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotBtnTypes）。
        /// </summary>
        public int PotBtnType = -1;

        /// <summary>
        /// 设备显示框板角度（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotFrameAngles）。
        /// </summary>
        public int PotFrameAngle = -1;

        /// <summary>
        /// 设备显示屏擦阈值（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotEraserThresholds）。
        /// </summary>
        public int PotEraserThreshold = -1;

        /// <summary>
        /// 设备显示笔粗（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotPenSizes）。
        /// </summary>
        public int PotPenSize = -1;

        /// <summary>
        /// 设备框板角度（若取-1则由固件提供）。
        /// （参考枚举 AppConfigDeviceData.PotFrameAngles）。
        /// </summary>
        public int PotFrameAngle_Device = 1;

        /// <summary>
        /// 设备屏擦阈值。（若取-1则由固件提供）。
        /// （参考枚举 AppConfigDeviceData.PotEraserThresholds）
        /// </summary>
        public int PotEraserThreshold_Device = 12;

        /// <summary>
        /// 设备笔粗。（若取-1则由固件提供）
        /// （参考枚举 AppConfigDeviceData.PotPenSizes）
        /// </summary>
        public int PotPenSize_Device = 4;

        /// <summary>
        /// 设备笔按钮。（若取-1则由固件提供）
        /// （参考枚举 AppConfigDeviceData.PotBtnTypes）
        /// </summary>
        public int PotBtnType_Device;

        #endregion

        #region 属性。

        /// <summary>
        /// 设备显示笔按钮模式（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotBtnTypes）。
        /// </summary>
        [JsonIgnore]
        public int PotBtnType_Display
        {
            // The shown value is the user value when set (0 or more), otherwise the device value.
            // For example, PotBtnType -1 with device 0 shows 0.
            get
            {
                if (PotBtnType >= 0)
                {
                    return PotBtnType;
                }
                else
                {
                    return PotBtnType_Device;
                }
            }
            set
            {
                // Values outside 0..1 are dropped without notice.
                if (value < 0 || value > 1)
                {
                    return;
                }
                // The user value is written only when the new value differs from what is shown.
                // Setting the shown value leaves -1 in place, so the display keeps following the
                // device.
                if ((PotBtnType >= 0 && value != PotBtnType)
                    || (PotBtnType < 0 && value != PotBtnType_Device))
                {
                    PotBtnType = value;
                }
            }
        }


        /// <summary>
        /// 设备显示框板角度（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotFrameAngles）。
        /// </summary>
        [JsonIgnore]
        public int PotFrameAngle_Display
        {
            get
            {
                if (PotFrameAngle >= 0)
                {
                    return PotFrameAngle;
                }
                else
                {
                    return PotFrameAngle_Device;
                }
            }
            set
            {
                // The frame angle accepts 0..3. Other values are dropped.
                if (value < 0 || value > 3)
                {
                    return;
                }
                if ((PotFrameAngle >= 0 && value != PotFrameAngle)
                    || (PotFrameAngle < 0 && value != PotFrameAngle_Device))
                {
                    PotFrameAngle = value;
                }
            }
        }


        /// <summary>
        /// 设备显示屏擦阈值（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotEraserThresholds）。
        /// </summary>
        [JsonIgnore]
        public int PotEraserThreshold_Display
        {
            get
            {
                // This test is > 0, not >= 0, so 0 also means "no user value" here. The setter
                // accepts 1..99.
                if (PotEraserThreshold > 0)
                {
                    return PotEraserThreshold;
                }
                else
                {
                    return PotEraserThreshold_Device;
                }
            }
            set
            {
                if (value < 1 || value > 99)
                {
                    return;
                }
                if ((PotEraserThreshold > 0 && value != PotEraserThreshold)
                    || (PotEraserThreshold <= 0 && value != PotEraserThreshold_Device))
                {
                    PotEraserThreshold = value;
                }
            }
        }

        /// <summary>
        /// 设备显示笔粗（若为-1则值由用户设置）。
        /// （参考枚举 AppConfigDeviceData.PotPenSizes）。
        /// </summary>
        [JsonIgnore]
        public int PotPenSize_Display
        {
            get
            {
                if (PotPenSize >= 0)
                {
                    return PotPenSize;
                }
                else
                {
                    return PotPenSize_Device;
                }
            }
            set
            {
                // The pen size accepts 0..6. Other values are dropped.
                if (value < 0 || value > 6)
                {
                    return;
                }
                if ((PotPenSize >= 0 && value != PotPenSize)
                    || (PotPenSize < 0 && value != PotPenSize_Device))
                {
                    PotPenSize = value;
                }
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 构造函数。
        /// </summary>
        public BoardConfig()
        {

        }

        /// <summary>
        /// Only user values are set here. Device values keep their field defaults: angle 1,
        /// threshold 12, pen size 4, button 0.
        /// </summary>
        public BoardConfig(int potBtnType, int potFrameAngle, int potEraserThreshold, int potPenSize)
        {
            this.PotBtnType = potBtnType;
            this.PotFrameAngle = potFrameAngle;
            this.PotEraserThreshold = potEraserThreshold;
            this.PotPenSize = potPenSize;
        }

        /// <summary>
        /// 重置设置为默认值。
        /// </summary>
        public void Reset()
        {
            // Only user values return to -1. Device values are untouched, so every display falls
            // back to the device.
            this.PotBtnType = -1;
            this.PotFrameAngle = -1;
            this.PotEraserThreshold = -1;
            this.PotPenSize = -1;
        }

        /// <summary>
        /// 设置属性。
        /// </summary>
        /// <param name="value">配置对象。</param>
        /// <param name="valueChanged">值是否变化。</param>
        /// <param name="stateChanged">状态是否变化。</param>
        public void SetProperties(BoardConfig value, out bool valueChanged, out bool stateChanged)
        {
            // Both flags stay false when value is null. Raw fields are copied, -1 included. User
            // fields raise valueChanged and device fields raise stateChanged.
            valueChanged = false;
            stateChanged = false;
            if (value != null)
            {
                if (this.PotBtnType != value.PotBtnType)
                {
                    this.PotBtnType = value.PotBtnType;
                    valueChanged = true;
                }
                if (this.PotFrameAngle != value.PotFrameAngle)
                {
                    this.PotFrameAngle = value.PotFrameAngle;
                    valueChanged = true;
                }
                if (this.PotEraserThreshold != value.PotEraserThreshold)
                {
                    this.PotEraserThreshold = value.PotEraserThreshold;
                    valueChanged = true;
                }
                if (this.PotPenSize != value.PotPenSize)
                {
                    this.PotPenSize = value.PotPenSize;
                    valueChanged = true;
                }
                if (this.PotBtnType_Device != value.PotBtnType_Device)
                {
                    this.PotBtnType_Device = value.PotBtnType_Device;
                    stateChanged = true;
                }
                if (this.PotFrameAngle_Device != value.PotFrameAngle_Device)
                {
                    this.PotFrameAngle_Device = value.PotFrameAngle_Device;
                    stateChanged = true;
                }
                if (this.PotEraserThreshold_Device != value.PotEraserThreshold_Device)
                {
                    this.PotEraserThreshold_Device = value.PotEraserThreshold_Device;
                    stateChanged = true;
                }
                if (this.PotPenSize_Device != value.PotPenSize_Device)
                {
                    this.PotPenSize_Device = value.PotPenSize_Device;
                    stateChanged = true;
                }
            }
        }


        /// <summary>
        /// 修改设置。
        /// 注意：DataTemplate中Source为null时default用后者数据进行显示;
        /// Source不为null时，默认用前者显示。
        /// </summary>
        /// <param name="value">配置对象。</param>
        public void Modify(BoardConfig value)
        {
            if (value != null)
            {
                // This goes through the Display setters, so range checks and the "differs from
                // shown" rule apply. A -1 in value arrives as its device value and is stored only
                // if it differs from this object's shown value.
                this.PotBtnType_Display = value.PotBtnType_Display;
                this.PotFrameAngle_Display = value.PotFrameAngle_Display;
                this.PotEraserThreshold_Display = value.PotEraserThreshold_Display;
                this.PotPenSize_Display = value.PotPenSize_Display;
            }
        }

        /// <summary>
        /// 是否正在修改数据。
        /// </summary>
        public bool IsModifying
        {
            get
            {
                // A user value counts as unmodified when it is -1 or below, or equal to the device
                // value. Any other user value makes this true.
                if (this.PotBtnType <= -1 || this.PotBtnType == this.PotBtnType_Device)
                {
                    if (this.PotFrameAngle <= -1 || this.PotFrameAngle == this.PotFrameAngle_Device)
                    {
                        if (this.PotEraserThreshold <= -1 || this.PotEraserThreshold == this.PotEraserThreshold_Device)
                        {
                            if (this.PotPenSize <= -1 || this.PotPenSize == this.PotPenSize_Device)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// 获取修改的设备配置JSON参数。注意，该方法将设备自身的配置对象同时修改为已设置的值。
        /// </summary>
        /// <param name="potBtnType">设备显示笔按钮模式（为-1则表示不修改，参考枚举 AppConfigDeviceData.PotBtnTypes）。</param>
        /// <param name="potFrameAngle">设备显示框板角度（为-1则表示不修改，参考枚举 AppConfigDeviceData.PotFrameAngles）。</param>
        /// <param name="potEraserThreshold">设备显示屏擦阈值（为-1则表示不修改，参考枚举 AppConfigDeviceData.PotEraserThresholds）。</param>
        /// <param name="potPenSize">设备显示笔粗（为-1则表示不修改，参考枚举 AppConfigDeviceData.PotPenSizes）。</param>
        public void GetModifyJsonParams(out int potBtnType, out int potFrameAngle, out int potEraserThreshold, out int potPenSize)
        {
            // A user value is sent only if it is set and differs from the device. It is also
            // copied into the device field, so afterwards IsModifying is false and a repeat call
            // returns all -1. For example, pen size 5 with device 4 gives 5, and the device field
            // becomes 5.
            if (this.PotBtnType > -1 && this.PotBtnType != this.PotBtnType_Device)
            {
                potBtnType = (int)this.PotBtnType;
                this.PotBtnType_Device = (int)this.PotBtnType;
            }
            else
            {
                potBtnType = -1;
            }

            if (this.PotFrameAngle > -1 && this.PotFrameAngle != this.PotFrameAngle_Device)
            {
                potFrameAngle = (int)this.PotFrameAngle;
                this.PotFrameAngle_Device = (int)this.PotFrameAngle;
            }
            else
            {
                potFrameAngle = -1;
            }

            if (this.PotEraserThreshold > -1 && this.PotEraserThreshold != this.PotEraserThreshold_Device)
            {
                potEraserThreshold = (int)this.PotEraserThreshold;
                this.PotEraserThreshold_Device = (int)this.PotEraserThreshold;
            }
            else
            {
                potEraserThreshold = -1;
            }

            if (this.PotPenSize > -1 && this.PotPenSize != this.PotPenSize_Device)
            {
                potPenSize = (int)this.PotPenSize;
                this.PotPenSize_Device = (int)this.PotPenSize;
            }
            else
            {
                potPenSize = -1;
            }
        }

        #endregion
    }
}
