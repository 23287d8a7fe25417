/*
 * Holds four pen and board settings, each as a pair: a device value and a user override, where a
 * negative override means "not overridden". The JSON-ignored _Display properties decide which of
 * the pair applies and check the range of any write. SetProperties copies all eight raw fields
 * from another object and reports which kind changed. Modify copies only the resolved values, and
 * IsModifying says whether any override differs from its device value. GetModifyJsonParams pulls
 * out the overrides to send and folds them into the device values, while Reset drops every
 * override back to -1.
 */
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 画板上的设置
    /// </summary>
    public class BoardConfig
    {   /// <summary>
        /// 用于设置的对象
        /// 0 -- 按钮模式下 -- 1 -- 画笔模式下,按键1 -- 画笔  按键2 -- 橡皮
        /// 由设备决定默认值
        /// </summary>
        public int PotBtnType_Device = 0;

        /// <summary>
        /// 显示的对象
        /// </summary>
        [JsonIgnore]
        public int PotBtnType_Display
        {
            get
            {
                // A negative override means unset, so the device value is shown; e.g. PotBtnType
                // -1 with PotBtnType_Device 0 displays 0.
                if (PotBtnType < 0)
                    return PotBtnType_Device;
                return PotBtnType;
            }
            set
            {
                // Values outside 0..1 are dropped without effect.
                if (value >= 0 && value <= 1)
                {
                    // A write is stored only if it differs from what is currently displayed. With
                    // override -1 and device 0, writing 0 stores nothing and the override stays
                    // unset, while writing 1 stores 1. With override 1 and device 0, writing 0
                    // stores 0 as an explicit override rather than returning to -1.
                    if ((PotBtnType >= 0 && value != PotBtnType) || (PotBtnType < 0 && value != PotBtnType_Device))
                        PotBtnType = value;
                }
            }
        }

        /// <summary>
        /// 光笔按键模式
        /// </summary>
        public int PotBtnType = -1;

        /// <summary>
        /// 笔选择框角度,1--宽松  2--默认  3--严格
        /// </summary>
        [JsonIgnore]
        public int PotFrameAngle_Display
        {
            get
            {
                if (PotFrameAngle < 0)
                    return PotFrameAngle_Device;
                return PotFrameAngle;
            }
            set
            {
                // Accepted range is 0..3; anything else is dropped.
                if (value >= 0 && value <= 3)
                {
                    if ((PotFrameAngle >= 0 && value != PotFrameAngle) || (PotFrameAngle < 0 && value != PotFrameAngle_Device))
                        PotFrameAngle = value;
                }
            }
        }

        /// <summary>
        /// Frame angle override; -1 means PotFrameAngle_Device is used.
        /// </summary>
        public int PotFrameAngle = -1;

        public int PotFrameAngle_Device = 1;

        /// <summary>
        /// 橡皮尺寸
        /// </summary>
        [JsonIgnore]
        public int PotEraserThreshold_Display
        {
            get
            {
                // Unlike the other pairs, this getter also treats 0 as unset: only a strictly
                // positive override wins over the device value.
                if (PotEraserThreshold > 0)
                    return PotEraserThreshold;
                return PotEraserThreshold_Device;
            }
            set
            {
                // Eraser size writes must lie in 1..99.
                if (value >= 1 && value <= 99)
                {
                    if ((PotEraserThreshold > 0 && value != PotEraserThreshold) || (PotEraserThreshold <= 0 && value != PotEraserThreshold_Device))
                        PotEraserThreshold = value;
                }
            }
        }

        /// <summary>
        /// Eraser override; -1 (or 0) falls back to PotEraserThreshold_Device.
        /// </summary>
        public int PotEraserThreshold = -1;

        /// <summary>
        /// Device eraser size used while no override is set.
        /// </summary>
        public int PotEraserThreshold_Device = 12;

        /// <summary>
        /// 画笔类型
        /// </summary>
        [JsonIgnore]
        public int PotPenSize_Display
        {
            get
            {
                // Here >= 0 counts as set, so 0 is a valid pen size override.
                if (PotPenSize >= 0)
                    return PotPenSize;
                return PotPenSize_Device;
            }
            set
            {
                // Pen size writes must lie in 0..6.
                if (value >= 0 && value <= 6)
                {
                    if ((PotPenSize >= 0 && value != PotPenSize) || (PotPenSize < 0 && value != PotPenSize_Device))
                        PotPenSize = value;
                }
            }
        }

        public int PotPenSize = -1;

        /// <summary>
        /// Device pen size used while no override is set.
        /// </summary>
        public int PotPenSize_Device = 4;

        /// <summary>
        /// 构造方法
        /// </summary>
        public BoardConfig()
        {

        }

        /// <summary>
        /// Sets only the overrides; the device fields keep their initial values 0, 1, 12 and 4.
        /// </summary>
        public BoardConfig(int potBtnType, int potFrameAngle, int potEraserThreshold, int potPenSize)
        {
            PotBtnType = potBtnType;
            PotFrameAngle = potFrameAngle;
            PotEraserThreshold = potEraserThreshold;
            PotPenSize = potPenSize;
        }

        /// <summary>
        /// 设置所有属性为未修改的状态
        /// </summary>
        public void Reset()
        {
            // Only overrides are cleared and device values are kept, so every _Display property
            // falls back to its device value.
            this.PotBtnType = -1;
            this.PotFrameAngle = -1;
            this.PotEraserThreshold = -1;
            this.PotPenSize = -1;
        }

        /// <summary>
        /// 从其他对象设置本对象的属性值
        /// </summary>
        public void SetProperties(BoardConfig value, out bool valueChanged, out bool stateChanged)
        {
            //根据返回值确定更新需要干什么
            valueChanged = false;
            // valueChanged reports differences in overrides and stateChanged differences in device
            // values; both stay false when value is null or nothing differs. Raw fields are
            // copied, so an unset -1 in value also clears an override here.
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

                //设备属性只要更新那么就是状态改变了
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
        /// 修改一些属性的值为另外一个对象相关属性值
        /// </summary>
        public void Modify(BoardConfig value)
        {
            if (value != null)
            {
                // Goes through the validating setters, so value's device value can become an
                // override here when it differs from this object's display, and out-of-range
                // values are skipped.
                this.PotBtnType_Display = value.PotBtnType_Display;
                this.PotFrameAngle_Display = value.PotFrameAngle_Display;
                this.PotEraserThreshold_Display = value.PotEraserThreshold_Display;
                this.PotPenSize_Display = value.PotPenSize_Display;
            }
        }

        /// <summary>
        /// 一些属性是否已经被修改
        /// </summary>
        public bool IsModifying
        {
            get
            {
                // True when at least one override is set and differs from its device value; an
                // override equal to its device value counts as unmodified.
                return !((this.PotBtnType <= -1 || this.PotBtnType == this.PotBtnType_Device)
                    && (this.PotFrameAngle <= -1 || this.PotFrameAngle == this.PotFrameAngle_Device)
                    && (this.PotEraserThreshold <= -1 || this.PotEraserThreshold == this.PotEraserThreshold_Device)
                    && (this.PotPenSize <= -1 || this.PotPenSize == this.PotPenSize_Device));
            }
        }

        /// <summary>
        /// 获得用于Json或者Bson的值
        /// </summary>
        public void GetModifyJsonParams(out int potBtnType, out int potFrameAngle, out int potEraserThreshold, out int potPenSize)
        {
            // Each output is the override when it is set and differs from the device value, else
            // -1. As a side effect, the device value takes the sent override, so a second call
            // yields -1 for that field and IsModifying treats it as unmodified. Example:
            // PotPenSize 2 with device 4 gives potPenSize 2 and sets the device value to 2.
            if (this.PotBtnType > -1 && this.PotBtnType != PotBtnType_Device)
            {
                potBtnType = this.PotBtnType;
                PotBtnType_Device = this.PotBtnType;
            }
            else potBtnType = -1;

            if (this.PotFrameAngle > -1 && this.PotFrameAngle != PotFrameAngle_Device)
            {
                potFrameAngle = this.PotFrameAngle;
                PotFrameAngle_Device = this.PotFrameAngle;
            }
            else potFrameAngle = -1;

            if (this.PotEraserThreshold > -1 && this.PotEraserThreshold != PotEraserThreshold_Device)
            {
                potEraserThreshold = this.PotEraserThreshold;
                PotEraserThreshold_Device = this.PotEraserThreshold;
            }
            else potEraserThreshold = -1;

            if (this.PotPenSize > -1 && this.PotPenSize != PotPenSize_Device)
            {
                potPenSize = this.PotPenSize;
                PotPenSize_Device = this.PotPenSize;
            }
            else potPenSize = -1;
        }
    }
}
