/*
 * Lets the user test a steering wheel and change its settings. At startup the window checks a
 * registry value and lists the attached wheels. It picks the last wheel of type CSWV2 or CSLE,
 * builds five pages around it and subscribes to its raw state reports. GetDeviceStateRaw decodes
 * each report into the shared bmsg struct, and a DispatcherTimer reads bmsg on the UI thread to
 * drive the function-test page's bars, button markers and D-pad highlight. The navigation radio
 * buttons swap the page shown in con and re-read device parameters before filling its controls.
 * SaveChanges collects the Settings and mouse-emulation controls into flags and a byte array,
 * sends them through fw and then reloads the device.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Threading;

using System.Runtime.CompilerServices;
using WindowsFormsApp1;

namespace SOLSALIO
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the latest decoded state of the wheel. GetDeviceStateRaw overwrites it field by
        /// field on every report and tmrPoll_Tick reads it. So btns (15 entries) and Gears (8
        /// entries) must be allocated before the first report arrives, as the constructor does.
        /// </summary>
        public struct WheelMsg
        {
            public byte fan_stage;
            public short analog;
            public byte i2c;
            public byte power_limit;
            public short threshold_offset;
            public sbyte threshold_offset_High;
            public sbyte threshold_offset_Low;
            public sbyte timer_offset;
            public sbyte timer_reduce_FFB_offset;
            private bool m_isFfbReductionActive;

            public Int32 clutch;
            public Int32 brake;
            public Int32 throttle;
            public Int32 handbrake;
            public Int32 X;
            public Int32 XAngle;
            public Int32 Y;
            public Int32 Z;

            public Int32 Rx;
	        public Int32 Ry;
            public Int32 Rz;
            public bool[] btns;
            public bool[] Gears;
            public Int32 LRrot;
            public Int32 Serirot;
            public Int32 Dpad;
            public Int32 HShifter;
        }
        /// <summary>
        /// Carries the same nine power and temperature fields, with the same names and types, as
        /// the first nine fields of WheelMsg.
        /// </summary>
        public struct DONG_MING_TEMPERATURE
        {
            public byte fan_stage;
            public short analog;
            public byte i2c;
            public byte power_limit;
            public short threshold_offset;
            public sbyte threshold_offset_High;
            public sbyte threshold_offset_Low;
            public sbyte timer_offset;
            public sbyte timer_reduce_FFB_offset;
        }

        private FWheelEnumerator m_WheelMap = null;
        private FWGetDeviceState m_deviceState = null;
        private int m_iElapsedTime = 0;
        private bool bSetMode = false;
        private int m_iPowerDropCount = 0;  
        /// <summary>
        /// Last D-pad value painted. It starts at -1, which no report can produce, so the first
        /// tick always repaints the four D-pad shapes.
        /// </summary>
        private int dPadCurVal = -1;
        private bool m_bPowerDropChecked = false;

        // DEBUG機能用変数
        private bool m_bDebugEnabled = false;
        /// <summary>
        /// Set from bit 4 of byte 29 on each report.
        /// </summary>
        private bool m_isFfbReductionActive = false;

        /// <summary>
        /// The instance built in the constructor is replaced by the matching entry of the wheel
        /// list when DisplayConnectedDevice finds one.
        /// </summary>
        private FWheel fw;

        /// <summary>
        /// Shared state: the report handler writes it and the poll timer reads it.
        /// </summary>
        private MainWindow.WheelMsg bmsg = new MainWindow.WheelMsg();

        /// <summary>
        /// Maps the X and Y axis combo box index to the byte stored in MouseSettingss[10] and [11].
        /// showMouseSetting maps the byte back by searching the same table.
        /// </summary>
        private byte[] AxesVal;
        /// <summary>
        /// Plays the same role for the rotary encoder combo box and MouseSettingss[12].
        /// </summary>
        private byte[] WheelEncodeVal;

        private SOLSALIO.Pages.FuncationTest funcationTest;
        private SOLSALIO.Pages.Mousesettings Mousesettings;
        private SOLSALIO.Pages.SETTINGS SETTINGS;
        private SOLSALIO.Pages.TuningMenu menu;
        private SOLSALIO.Pages.Update Update;


        /// <summary>
        /// The fourteen-byte mouse emulation block sent by UpdateMouseSetting. SaveChanges fills it
        /// as follows: [0] emulation on or off, [1] always 1, [2..3] hotkey, [4..5] left, [6..7]
        /// right, [8..9] middle button pairs, [10] X axis, [11] Y axis, [12] rotary encoder and
        /// [13] the button speed slider.
        /// </summary>
        byte[] MouseSettingss = new byte[14]{ 1, 1, 0, 128, 3, 32, 255, 0, 255, 0, 24, 25, 255, 14 };
        /// <summary>
        /// Set only by SaveChanges, from the Settings check boxes (1 when checked, else 0), just
        /// before being sent.
        /// </summary>
        public uint CombinedPedals;
        public uint MSS2TSP;


        /// <summary>
        /// Each row is the two-byte code for one entry of the hotkey and mouse button combo boxes,
        /// indexed by SelectedIndex. The constructor replaces this seventeen-row table with a
        /// sixteen-row one, and that is the table showMouseSetting and SaveChanges use.
        /// </summary>
        byte[,] Mousebtnval = new byte[,] {  {255,0}, {1,8}, {1,4}, {3,2}, {0,16}, {0,128}, {1,128}, { 0,64}, { 1,64}, { 0,32}, { 0,16}, { 1,16}, { 1,32}, { 3,32}, { 3,16}, { 1,2},  { 1,1} };

        private string m_PASSWORD = "PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Index in m_WheelMap.WheelList of the wheel being shown, or -1 when none matched. The
        /// constructor, tmrPoll_Tick and DebugControlEnable all branch on -1.
        /// </summary>
        private int m_indexCSLE = -1;

        private int BLOCK_SIZE = 50;

        private bool m_bLogWrite = true;

        private DispatcherTimer tmrPoll = null;
        private delegate void deleTaskThreadStatusUpdate(string tip);
        /// <summary>
        /// Steering range used to scale XAngle and the angle track bar. The constructor overwrites
        /// this 30 with 450, and DisplayConnectedDevice then overwrites it with the wheel's own
        /// value once a wheel is found.
        /// </summary>
        private int iWheelRotation = 30; //steering wheel rotation
        /// <summary>
        /// The values bmsg.Dpad takes for the four directions and for release. Any other value of
        /// the low nibble matches no case in tmrPoll_Tick.
        /// </summary>
        enum DpadStatus
        {
            DUP = 0,
            DDOWN = 4,
            DLEFT = 6,
            DRIGHT = 2,
            DNONE = 8
        }

        /// <summary>
        /// The report arrays are allocated and the timer started before the registry check.
        /// Enumeration must come before DisplayConnectedDevice, which sets m_indexCSLE. The state
        /// subscription is made only for a matched wheel, so otherwise m_deviceState stays null for
        /// tmrPoll_Tick.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            bmsg = new MainWindow.WheelMsg();
            iWheelRotation = 450;
            MouseSettingss = new byte[14] { 1, 1, 0, 128, 3, 32, 255, 0, 255, 0, 24, 25, 255, 14 };
            bmsg = new MainWindow.WheelMsg();
            // Sixteen rows, one per button combo box entry; showMouseSetting loops exactly 16
            // times over it.
            Mousebtnval = new byte[16, 2] {  {255,0}, {1,8}, {1,4}, {3,2}, {0,16}, {0,128}, {1,128}, { 0,64}, { 1,64}, { 0,32}, { 1,16}, { 1,32}, { 3,32}, { 3,16}, { 1,2},  { 1,1} };
            AxesVal = new byte[3] { 255, 24, 25 };
            WheelEncodeVal = new byte[2] { 255, 27 };
            fw = new FWheel();
            bmsg.btns = new bool[15];
            bmsg.Gears = new bool[8];

            tmrPoll = new DispatcherTimer();
            // This TimeSpan constructor counts 100-nanosecond ticks, so the interval is 0.1 ms.
            tmrPoll.Interval = new TimeSpan(1000);
            tmrPoll.Tick += tmrPoll_Tick;
            // tmrPoll_Tick checks IsLoaded first, so ticks raised before the window loads do no
            // work.
            tmrPoll.Start();

            // A failed check shows a message and closes the window before any wheel is enumerated.
            if (AccessCheck() == false)
            {
                MessageBox.Show("驱动安装不正确！");
                Close();
                return;
            }

            // The enumerator receives the window handle and must exist before
            // DisplayConnectedDevice walks its WheelList.
            m_WheelMap = new FWheelEnumerator(hWnd);

            DisplayConnectedDevice();

            // Only a matched wheel gets a state reader. Its raw reports go to GetDeviceStateRaw
            // and its disconnect goes to DeviceDisconnected.
            if (-1 != m_indexCSLE)
            {
                m_deviceState = new FWGetDeviceState(m_WheelMap.WheelList[m_indexCSLE], true);

                m_deviceState.recvDataRaw += new SOLSALIO.DelegateGetDeviceStateRaw(GetDeviceStateRaw);
                m_deviceState.deviceDisconnected += new SOLSALIO.DelegateDeviceDown(DeviceDisconnected);
            }
        }
        /// <summary>
        /// Close has to run on the window's dispatcher thread. Dispatcher.Invoke runs it there and
        /// blocks the caller until it finishes.
        /// </summary>
        void DeviceDisconnected()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }
        /// <summary>
        /// Decodes one raw report into bmsg by fixed byte offsets: 8-16 power and temperature
        /// values, 17-18 steering, 19-24 pedals, 25-26 two signed axes, 27 handbrake, 1-5 buttons,
        /// gears, rotaries and D-pad, and 29 status bits. The array must hold at least 30 bytes. It
        /// writes only bmsg and m_isFfbReductionActive; tmrPoll_Tick turns them into screen values.
        /// </summary>
        void GetDeviceStateRaw(ref byte[] deviceStateRaw)
        {
            // Power Warning Level
            bmsg.fan_stage = deviceStateRaw[8];
            bmsg.power_limit = deviceStateRaw[9];

            // NTC(load)
            byte l_lowByte = deviceStateRaw[10];
            byte l_highByte = deviceStateRaw[11];
            // Little-endian, with byte 10 low and byte 11 high; for example 0x34, 0x12 gives
            // 0x1234 = 4660. The cast keeps the low 16 bits, so in the default unchecked context a
            // high byte of 0x80 or more reads negative.
            bmsg.analog = (short)(l_lowByte | (l_highByte << 8));

            bmsg.i2c = deviceStateRaw[12];

            // Here the byte order is reversed: byte 13 is the high byte and byte 14 the low. Each
            // byte is also kept on its own as a signed value, so 0xFF reads as -1.
            l_lowByte = deviceStateRaw[14];
            l_highByte = deviceStateRaw[13];
            bmsg.threshold_offset_High = (sbyte)(l_highByte);
            bmsg.threshold_offset_Low = (sbyte)(l_lowByte);
            bmsg.threshold_offset = (short)(l_lowByte | (l_highByte << 8));

            bmsg.timer_offset = (sbyte)(deviceStateRaw[15]);
            bmsg.timer_reduce_FFB_offset = (sbyte)(deviceStateRaw[16]);
            byte デバイス状態 = deviceStateRaw[29];
            // Only bit 4 of byte 29 sets this flag. HShifter below takes the byte without that
            // bit.
            m_isFfbReductionActive = (デバイス状態 & 0x10) != 0;


            // Little-endian 16-bit steering position from 0 to 65535, with byte 17 as the low
            // byte.
            bmsg.X = (deviceStateRaw[18] * 256) + deviceStateRaw[17];
            // Maps the position to degrees around the centre value 32767, using integer division
            // that truncates. With iWheelRotation 450, X 65535 gives 32768*450/65535 = 225, X 0
            // gives -224 and X 32767 gives 0.
            bmsg.XAngle =((bmsg.X - 32767)*iWheelRotation) / 65535;

            // Bytes 25 and 26 are sign and magnitude: bit 7 picks the side and bits 0-6 give the
            // distance from the centre value 127. With bit 7 clear the result is 127 minus the
            // magnitude, so 0x10 gives 111 and 0x7F gives 0. With bit 7 set, two's complement
            // negation plus 255 gives 255 minus the magnitude, so 0x90 gives 239 and 0x80 gives
            // 255.
            if (deviceStateRaw[25] == 0)
            {
                bmsg.Rx = 127;
            }
            else
            {
                if ((deviceStateRaw[25] >> 7) == 0)
                {
                    bmsg.Rx = 127 - (deviceStateRaw[25] & 0x7F);
                }
                else
                {
                    bmsg.Rx = (~(deviceStateRaw[25] & 0x7F) + 0x1) + 128 + 127;
                }
            }
            // Same decoding as Rx above, applied to byte 26.
            if (deviceStateRaw[26] == 0)
            {
                bmsg.Ry = 127;
            }
            else
            {
                if ((deviceStateRaw[26] >> 7) == 0)
                {
                    bmsg.Ry = 127 - (deviceStateRaw[26] & 0x7F);
                }
                else
                {
                    bmsg.Ry = (~(deviceStateRaw[26] & 0x7F) + 0x1) + 128 + 127;
                }
            }

            // Buttons are single bits scattered over bytes 1, 2 and 4. Each line either sets or
            // clears one entry, so a released button reads false on the next report.
            if (((deviceStateRaw[2] >> 3) & 0x01) > 0) bmsg.btns[0] = true; else bmsg.btns[0] = false;
            if (((deviceStateRaw[2] >> 2) & 0x01) > 0) bmsg.btns[1] = true; else bmsg.btns[1] = false;
            if (((deviceStateRaw[4] >> 1) & 0x01) > 0) bmsg.btns[2] = true; else bmsg.btns[2] = false;
            if (((deviceStateRaw[1] >> 4) & 0x01) > 0) bmsg.btns[3] = true; else bmsg.btns[3] = false;
            if (((deviceStateRaw[1] >> 7) & 0x01) > 0) bmsg.btns[4] = true; else bmsg.btns[4] = false;
            if (((deviceStateRaw[2] >> 7) & 0x01) > 0) bmsg.btns[5] = true; else bmsg.btns[5] = false;
            if (((deviceStateRaw[1] >> 6) & 0x01) > 0) bmsg.btns[6] = true; else bmsg.btns[6] = false;
            if (((deviceStateRaw[2] >> 6) & 0x01) > 0) bmsg.btns[7] = true; else bmsg.btns[7] = false;
            if (((deviceStateRaw[1] >> 5) & 0x01) > 0) bmsg.btns[8] = true; else bmsg.btns[8] = false;
            if (((deviceStateRaw[2] >> 4) & 0x01) > 0) bmsg.btns[9] = true; else bmsg.btns[9] = false;
            if (((deviceStateRaw[2] >> 5) & 0x01) > 0) bmsg.btns[10] = true; else bmsg.btns[10] = false;
            if (((deviceStateRaw[4] >> 5) & 0x01) > 0) bmsg.btns[11] = true; else bmsg.btns[11] = false;
            if (((deviceStateRaw[4] >> 4) & 0x01) > 0) bmsg.btns[12] = true; else bmsg.btns[12] = false;
            if (((deviceStateRaw[2] >> 1) & 0x01) > 0) bmsg.btns[13] = true; else bmsg.btns[13] = false;
            if (((deviceStateRaw[2]) & 0x01) > 0) bmsg.btns[14] = true; else bmsg.btns[14] = false;
            // fw.CombinedPedals is checked on each report; if it is neither 0 nor 1, the three
            // pedal fields keep their previous values. In separate mode each pedal is a
            // little-endian 16-bit value inverted as 65535 minus raw, so raw 0 reads 65535. The
            // clutch uses bytes 23-24, the brake 21-22 and the throttle 19-20.
            if (fw.CombinedPedals == 0)
            {
                bmsg.clutch = (((deviceStateRaw[24] * 256) + deviceStateRaw[23]) - 65535) * -1;
                bmsg.brake = (((deviceStateRaw[22] * 256) + deviceStateRaw[21]) - 65535) * -1;
                bmsg.throttle = (((deviceStateRaw[20] * 256) + deviceStateRaw[19]) - 65535) * -1;
            }
            else if (fw.CombinedPedals == 1)
            {
                // In combined mode the clutch comes from bytes 21-22 instead, and bytes 23-24 hold
                // one uninverted axis split at 32767. Below 32767 the value is the throttle and
                // the brake is parked at 32767. Above it the value is the brake and the throttle
                // is parked at 32767. Exactly 32767 sets both to 32767. For example, raw 1000
                // gives throttle 1000 and brake 32767.
                bmsg.clutch= ((deviceStateRaw[22] * 256) + deviceStateRaw[21] - 65535) * -1;   
                int l_val = (deviceStateRaw[24] * 256) + deviceStateRaw[23];
                if (l_val >= 0 && l_val < 32767)
                {
                    bmsg.throttle = l_val;
                    bmsg.brake = 32767;
                }
                else if (l_val > 32767 && l_val <= 65535)
                {
                    bmsg.brake = l_val;
                    bmsg.throttle = 32767;
                }
                else
                {
                    bmsg.throttle = l_val; 
                    bmsg.brake = l_val;
                }
            }
            // Inverted 8-bit handbrake, so raw 0 reads 255 and raw 255 reads 0.
            bmsg.handbrake = 255 - deviceStateRaw[27];

            // Byte 3 carries one bit per gear, with bit n going into Gears[n].
            if (((deviceStateRaw[3]) & 0x01) > 0) bmsg.Gears[0] = true; else bmsg.Gears[0] = false;
            if (((deviceStateRaw[3] >> 1) & 0x01) > 0) bmsg.Gears[1] = true; else bmsg.Gears[1] = false;
            if (((deviceStateRaw[3] >> 2) & 0x01) > 0) bmsg.Gears[2] = true; else bmsg.Gears[2] = false;
            if (((deviceStateRaw[3] >> 3) & 0x01) > 0) bmsg.Gears[3] = true; else bmsg.Gears[3] = false;
            if (((deviceStateRaw[3] >> 4) & 0x01) > 0) bmsg.Gears[4] = true; else bmsg.Gears[4] = false;
            if (((deviceStateRaw[3] >> 5) & 0x01) > 0) bmsg.Gears[5] = true; else bmsg.Gears[5] = false;
            if (((deviceStateRaw[3] >> 6) & 0x01) > 0) bmsg.Gears[6] = true; else bmsg.Gears[6] = false;
            if (((deviceStateRaw[3] >> 7) & 0x01) > 0) bmsg.Gears[7] = true; else bmsg.Gears[7] = false;

            // Bit 2 of byte 4 wins when bits 2 and 3 are both set; 0 means neither is set.
            if (((deviceStateRaw[4] >> 2) & 0x01) == 1)
            {
                bmsg.LRrot = 1;
            }
            else if (((deviceStateRaw[4] >> 3) & 0x01) == 1)
            {
                bmsg.LRrot = 2;
            }
            else
            {
                bmsg.LRrot = 0;
            }

            // Same priority scheme, applied to bits 0 and 1 of byte 5.
            if (((deviceStateRaw[5]) & 0x01) == 1)
            {
                bmsg.Serirot = 1;
            }
            else if (((deviceStateRaw[5] >> 1) & 0x01) == 1)
            {
                bmsg.Serirot = 2;
            }
            else
            {
                bmsg.Serirot = 0;
            }

            // The D-pad is the low four bits of byte 1. Bits 4..7 of that byte are read above as
            // buttons 3, 4, 6 and 8.
            bmsg.Dpad = deviceStateRaw[1] & 0x0F;
            // The byte is promoted to int and ~0x10 clears only bit 4, so HShifter ranges over
            // 0..0xEF. For example, a status byte of 0x11 gives 1.
            bmsg.HShifter = deviceStateRaw[29] & ~0x10;



        }
        /// <summary>
        /// Runs on the UI thread at each DispatcherTimer tick and copies the latest bmsg into the
        /// function-test and Settings controls. With no matched wheel, the first tick after loading
        /// closes the window. m_deviceState is non-null only when a wheel matched, which is also
        /// when the pages were built, so the page fields used below are set.
        /// </summary>
        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            if (this.IsLoaded)
            {
                if (-1 == m_indexCSLE)
                {
                    Close();
                }
                if (m_deviceState != null)
                {

                    // Integer arithmetic: the centre value 127 gives 12700/255 = 49, and the
                    // full-scale value 255 gives 100.
                    funcationTest.progressBarRx.Value = bmsg.Rx * 100 / 255;
                    funcationTest.progressBarRy.Value = bmsg.Ry * 100 / 255;

                    funcationTest.txtXVal.Text = bmsg.X.ToString();
                    funcationTest.txtXAngle.Text = bmsg.XAngle.ToString();
                    // Shifts the signed angle so the track bar runs from 0 to iWheelRotation. With
                    // 450, XAngle -224 maps to 1, 0 maps to 225 and 225 maps to 450.
                    funcationTest.trackBarAngle.Value = iWheelRotation * 1.0 / 2 + bmsg.XAngle;

                    // A marker is shown only while its button bit is set; Hidden keeps the
                    // marker's layout space.
                    funcationTest.btn1.Visibility = (bmsg.btns[0] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn2.Visibility = (bmsg.btns[1] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn3.Visibility = (bmsg.btns[2] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn4.Visibility = (bmsg.btns[3] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn5.Visibility = (bmsg.btns[4] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn6.Visibility = (bmsg.btns[5] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn7.Visibility = (bmsg.btns[6] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn8.Visibility = (bmsg.btns[7] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn9.Visibility = (bmsg.btns[8] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn10.Visibility = (bmsg.btns[9] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btn11.Visibility = (bmsg.btns[10] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btnJoyStick.Visibility = (bmsg.btns[11] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btnDPad.Visibility = (bmsg.btns[12] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btnLeftPaddle.Visibility = (bmsg.btns[13] ? Visibility.Visible : Visibility.Hidden);
                    funcationTest.btnRightPaddle.Visibility = (bmsg.btns[14] ? Visibility.Visible : Visibility.Hidden);
                    // Values at or above 65535 are clamped to a full bar; any lower value shows as
                    // its fraction of 65535.
                    if (bmsg.clutch < 65535)
                    {
                        funcationTest.BarClutch.CurrentValue1 = bmsg.clutch * 1.0 / 65535;          
                    }
                    else
                    {
                        funcationTest.BarClutch.CurrentValue1 = 1;
                    }
                    // Bar scaling follows the same mode flag that GetDeviceStateRaw used to split
                    // the pedals.
                    if (fw.CombinedPedals == 0)
                    {
                        if (bmsg.brake < 65535)
                        {
                            funcationTest.BarBrake.CurrentValue1 = bmsg.brake * 1.0 / 65535;
                        }
                        else
                        {
                            funcationTest.BarBrake.CurrentValue1 = 1;
                        }
                        if (bmsg.throttle < 65535)
                        {
                            funcationTest.BarThrottle.CurrentValue1 = bmsg.throttle * 1.0 / 65535;
                        }
                         else 
                        {
                            funcationTest.BarThrottle.CurrentValue1 = 1;
                        }
                    }
                    else
                    {
                        // In combined mode the throttle bar grows as the value falls below 32767:
                        // 0 gives 1.0 and 16383 gives about 0.5. A throttle of 32767 or more,
                        // which includes the parked value, shows 0.
                        if (bmsg.throttle < 32767)
                        {
                            funcationTest.BarThrottle.CurrentValue1 = ((bmsg.throttle -32767)*-1 )*1.0 / 32767;
                        }
                        else if (bmsg.throttle == 0)
                        {
                            funcationTest.BarThrottle.CurrentValue1 = 1;
                        }
                        else
                        {
                           funcationTest.BarThrottle.CurrentValue1 = 0;
                        }
                        // The brake bar grows upward from the parked value 32767: 32767 gives 0
                        // and 49151 gives about 0.5. A brake of 65535 takes the separate branch
                        // and shows a full bar.
                        if (bmsg.brake < 65535)
                        {
                           funcationTest.BarBrake.CurrentValue1 = (bmsg.brake - 32767) * 1.0 / 32767;
                        }
                        else if(bmsg.brake == 65535)
                        {
                           funcationTest.BarBrake.CurrentValue1 = 1;
                        }
                        else
                        {
                           funcationTest.BarBrake.CurrentValue1 = 0;
                        }
                    }

                    // bmsg.handbrake always lies in 0..255 after decoding, so one of these
                    // branches applies; for example, 51 gives 0.2.
                    if (bmsg.handbrake == 0)
                    {
                        funcationTest.BarHandbrake.CurrentValue1 = 0;
                    }
                    else if(bmsg.handbrake == 255)
                    {
                        funcationTest.BarHandbrake.CurrentValue1 = 1;
                    }
                    else if (bmsg.handbrake > 0 && bmsg.handbrake < 255)
                    {
                        funcationTest.BarHandbrake.CurrentValue1 = bmsg.handbrake*1.0/255;
                    }

                    // Each rotary shows as either a full or an empty bar, using the 0..100 range
                    // set in DisplayConnectedDevice.
                    if (bmsg.LRrot == 1)
                    {
                        funcationTest.progressBaLrot.Value = 100;
                        funcationTest.progressBaRrot.Value = 0;
                    }
                    else if(bmsg.LRrot == 2)
                    {
                        funcationTest.progressBaRrot.Value = 100;
                        funcationTest.progressBaLrot.Value = 0;
                    }
                    else
                    {
                        funcationTest.progressBaRrot.Value = 0;
                        funcationTest.progressBaLrot.Value = 0;
                    }

                    // Repaints only when the D-pad value changes. An unlisted value is still
                    // stored in dPadCurVal, so the previous highlight stays until a listed value
                    // arrives.
                    if (dPadCurVal != bmsg.Dpad)
                    {
                        dPadCurVal = bmsg.Dpad;

                        switch (dPadCurVal)
                        {
                            case (int)DpadStatus.DUP:
                                funcationTest.DpadU.Fill=new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                funcationTest.DpadD.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadL.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadR.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                                break;
                            case (int)DpadStatus.DRIGHT:
                                funcationTest.DpadU.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadD.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadL.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadR.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

                                break;
                            case (int)DpadStatus.DDOWN:
                                funcationTest.DpadU.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadD.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                funcationTest.DpadL.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadR.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                                break;
                            case (int)DpadStatus.DLEFT:
                                funcationTest.DpadU.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadD.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadL.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                                funcationTest.DpadR.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                                break;
                            case (int)DpadStatus.DNONE:
                                funcationTest.DpadU.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadD.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadL.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                                funcationTest.DpadR.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                                break;
                        }
                    }
                    // Calibration is disabled only while byte 29, less the FFB reduction bit,
                    // equals exactly 1.
                    if(bmsg.HShifter == 1)
                    {
                        SETTINGS.btnHShifterCalibration.IsEnabled = false;
                    }
                    else
                    {
                        SETTINGS.btnHShifterCalibration.IsEnabled = true;
                    }
                }
            }
        }


        /// <summary>
        /// Sends one command to the shown wheel, with 0xFF to enable or 0x00 to disable as the
        /// fourth argument. Nothing is sent when no wheel matched.
        /// </summary>
        private void DebugControlEnable(bool bEnable)
        {
            if (-1 != m_indexCSLE)
            {
                byte btData = (byte)(bEnable ? 0xFF : 0x00);

                m_WheelMap.WheelList[m_indexCSLE].SendCommand(0, 249, 16, btData, 0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Passes only when HKEY_CURRENT_USER\SOFTWARE holds a LogBeta value whose text, with
        /// spaces removed, equals a fixed string. A missing key or value yields null and so returns
        /// false.
        /// </summary>
        private bool AccessCheck()
        {
            object value = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE", true)?.GetValue("LogBeta");
            return value != null && value.ToString().Replace(" ", "").Equals("2022");
        }

        /// <summary>
        /// Takes the angle from the tuning page's track bar.
        /// </summary>
        private void btnSaveWheelAngle_Click(object sender, RoutedEventArgs e)
        {
            // Keeping the field equal to the value sent keeps XAngle scaling consistent with the
            // device, and the Settings slider keeps SaveChanges from writing the old value back.
            iWheelRotation = (int)menu.trackBarAngle.Value;
            fw.UpdateWheelRotation((uint)iWheelRotation);
            SETTINGS.trackBarSteerVal.Value = iWheelRotation;
            funcationTest.trackBarAngle.Maximum = iWheelRotation;
        }

        /// <summary>
        /// Resets only the local array and the controls that show it; nothing reaches the device
        /// until SaveChanges runs. Element 13, the button speed, is set to 15 here.
        /// </summary>
        private void btnSetDefaultButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            MouseSettingss = new byte[14] { 1, 1, 0, 128, 3, 32, 255, 0, 255, 0, 24, 25, 255, 15 };
            showMouseSetting();
        }

        /// <summary>
        /// DisplayConnectedDevice attaches these test and calibration handlers to page buttons, and
        /// each one forwards a single call to fw.
        /// </summary>
        private void btnWheel7SegmentDisplayTest_Click(object sender, RoutedEventArgs e)
        {
            fw.Wheel7SegmentDisplayTest();
        }

        private void btnWheelBaseGswLedTest_Click(object sender, RoutedEventArgs e)
        {
            fw.WheelBaseGswLedTest();
        }

        private void btnWheelCenterCalibration_Click(object sender, RoutedEventArgs e)
        {
            fw.WheelCenterCalibration();
        }

        private void btnWheelFFBTest_Click(object sender, RoutedEventArgs e)
        {
            fw.WheelFFBTest();
        }

        private void btnWheelRevLedTest_Click(object sender, RoutedEventArgs e)
        {
            fw.WheelRevLedTest();
        }

        private void btnWheelVibrationTest_Click(object sender, RoutedEventArgs e)
        {
            fw.WheelVibrationTest();
        }
        /// <summary>
        /// Fills lstWheels with every enumerated wheel name. It sets m_indexCSLE to the index of
        /// the last wheel whose type is CSWV2 or CSLE, because later matches overwrite earlier
        /// ones; offset - 1 is the current index.
        /// </summary>
        private void DisplayConnectedDevice()
        {
            int offset = 1;
            m_indexCSLE = -1;
            lstWheels.Items.Clear();
            foreach (var wheel in m_WheelMap.WheelList)
            {
                lstWheels.Items.Add(wheel.WheelName);

                if (wheel.WheelType == FW_FILTER_USB_WHEELTYPE.CSWV2 || wheel.WheelType == FW_FILTER_USB_WHEELTYPE.CSLE)
                {
                    m_indexCSLE = offset - 1;
                }
                ++offset;
            }
            if (-1 != m_indexCSLE)
            {
                // fw and every page bind to the wheel whose reports are shown. With no matching
                // wheel, the pages stay null.
                fw = m_WheelMap.WheelList[m_indexCSLE];
                fw.GetParaM();
                iWheelRotation = (int)(m_WheelMap.WheelList[m_indexCSLE].WheelRotation);
                // The pages are created only here, so navigation, showMouseSetting and SaveChanges
                // all depend on a wheel having matched.
                funcationTest = new SOLSALIO.Pages.FuncationTest(fw);
                Mousesettings = new SOLSALIO.Pages.Mousesettings(fw);
                SETTINGS = new SOLSALIO.Pages.SETTINGS(fw, this);
                menu = new SOLSALIO.Pages.TuningMenu(fw);
                Update = new Pages.Update(fw);
                // The hardware test and calibration buttons sit on the pages, but this window
                // handles their clicks.
                funcationTest.btnWheelFFBTest.Click += btnWheelFFBTest_Click;
                funcationTest.btnWheelRevLedTest.Click += btnWheelRevLedTest_Click;
                funcationTest.btnWheelVibrationTest.Click += btnWheelVibrationTest_Click;
                funcationTest.btnWheel7SegmentDisplayTest.Click += btnWheel7SegmentDisplayTest_Click;
                funcationTest.btnWheelBaseGswLedTest.Click += btnWheelBaseGswLedTest_Click;
                SETTINGS.btnWheelCenterCalibration.Click += btnWheelCenterCalibration_Click;
                menu.btnSaveWheelAngle.Click += btnSaveWheelAngle_Click;
                Mousesettings.btnSetDefaultButtonSetting.Click += btnSetDefaultButtonSetting_Click;
                // The Settings slider and the function-test track bar both start from the wheel's
                // range. The track bar spans 0..iWheelRotation to match the shifted angle that
                // tmrPoll_Tick writes.
                SETTINGS.trackBarSteerVal.Value = iWheelRotation;
                funcationTest.trackBarAngle.Maximum = iWheelRotation;
                funcationTest.trackBarAngle.Minimum = 0;

                funcationTest.progressBaLrot.Maximum = 100;
                funcationTest.progressBaLrot.Minimum = 0;

                funcationTest.progressBaRrot.Maximum = 100;
                funcationTest.progressBaRrot.Minimum = 0;

            }
        }

        private void bt1_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the function-test page and refreshes the mouse settings from the device, since
        /// showMouseSetting also fills that page's emulation status label.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (btt1.IsChecked.Value)
            {
                con.Content = funcationTest;
                fw.GetParaM();
                MouseSettingss = fw.MouseSetting;
                showMouseSetting();
            }
        }
   
        /// <summary>
        /// Re-reads parameters before showing Settings; any nonzero CombinedPedals or MSS2TSP value
        /// checks its box.
        /// </summary>
        private void btt2_Click(object sender, RoutedEventArgs e)
        {
            if (btt2.IsChecked.Value)
            {
                con.Content = SETTINGS;
                fw.GetParaM();

                if (fw.CombinedPedals == 0)
                {
                    SETTINGS.chkCombinedPedals.IsChecked = false;
                }
                else
                {
                    SETTINGS.chkCombinedPedals.IsChecked = true;
                }

                if (fw.MSS2TSP == 0)
                {
                    SETTINGS.chkMSS2TSP.IsChecked = false;
                }
                else
                {
                    SETTINGS.chkMSS2TSP.IsChecked = true;
                }

            }
        }

        /// <summary>
        /// Only swaps the content; this handler does not refresh the tuning page from the device.
        /// </summary>
        private void btt3_Click(object sender, RoutedEventArgs e)
        {
            if (btt3.IsChecked.Value)
            {
                con.Content = menu;

            }
        }

        /// <summary>
        /// Re-reads the mouse block from the device each time the page opens, so showMouseSetting
        /// overwrites any unsaved edits on that page.
        /// </summary>
        private void btt4_Click(object sender, RoutedEventArgs e)
        {
            if (btt4.IsChecked.Value)
            {
                con.Content = Mousesettings;
                fw.GetParaM();
                MouseSettingss = fw.MouseSetting;
                showMouseSetting();
            }

        }

        private void btt5_Click(object sender, RoutedEventArgs e)
        {
            if (btt5.IsChecked.Value)
            {
                con.Content = Update;

            }
        }

       
        
        /// <summary>
        /// Writes every setting from the pages to the device in a fixed order, then calls
        /// DeviceReload last. Each button combo box must have a SelectedIndex from 0 to 15, and
        /// each axis or encoder combo box one within AxesVal or WheelEncodeVal, or the table lookup
        /// throws. MouseSettingss is modified in place before it is sent.
        /// </summary>
        private void SaveChanges()
        {
            iWheelRotation = (int)SETTINGS.trackBarSteerVal.Value;
            fw.UpdateWheelRotation((uint)iWheelRotation);
            funcationTest.trackBarAngle.Maximum = iWheelRotation;

            if (SETTINGS.chkCombinedPedals.IsChecked == true) CombinedPedals = 1; else CombinedPedals = 0;
            fw.UpdateCombinedPedals(CombinedPedals);
            if (SETTINGS.chkMSS2TSP.IsChecked == true) MSS2TSP = 1; else MSS2TSP = 0;
            fw.UpdateMSS2TSP(MSS2TSP);

            if (Mousesettings.chkEmulateMouse.IsChecked == true) MouseSettingss[0] = 1; else MouseSettingss[0] = 0;
            MouseSettingss[1] = 1;
            MouseSettingss[2] = Mousebtnval[Mousesettings.cbHotkey.SelectedIndex, 0];
            MouseSettingss[3] = Mousebtnval[Mousesettings.cbHotkey.SelectedIndex, 1];

            MouseSettingss[4] = Mousebtnval[Mousesettings.cbLeftButton.SelectedIndex, 0];
            MouseSettingss[5] = Mousebtnval[Mousesettings.cbLeftButton.SelectedIndex, 1];


            MouseSettingss[6] = Mousebtnval[Mousesettings.cbRightButton.SelectedIndex, 0];
            MouseSettingss[7] = Mousebtnval[Mousesettings.cbRightButton.SelectedIndex, 1];

            MouseSettingss[8] = Mousebtnval[Mousesettings.cbMiddleButton.SelectedIndex, 0];
            MouseSettingss[9] = Mousebtnval[Mousesettings.cbMiddleButton.SelectedIndex, 1];


            MouseSettingss[10] = AxesVal[Mousesettings.cbXAxis.SelectedIndex];
            MouseSettingss[11] = AxesVal[Mousesettings.cbYAxis.SelectedIndex];

            MouseSettingss[12] = WheelEncodeVal[Mousesettings.cbRotaryEncoder.SelectedIndex];
            // The slider value is truncated to a byte; for example, 14.7 becomes 14.
            MouseSettingss[13] = (byte)(Mousesettings.sliderButtonSpeed.Value);

            fw.UpdateMouseSetting(MouseSettingss);
            fw.DeviceReload();
        }
        /// <summary>
        /// Reverses the mouse packing done in SaveChanges: each combo box index is found by
        /// searching its table for the stored byte or byte pair. When nothing matches, that combo
        /// box keeps its current selection. funcationTest and Mousesettings must already exist.
        /// </summary>
        private void showMouseSetting()
        {
            if (MouseSettingss[0] == 0)
            {
                funcationTest.lbMouseEmulationStatus.Text = "OFF";
                Mousesettings.chkEmulateMouse.IsChecked = false;
                MouseSettingEnable(false);
            }
            else
            {
                funcationTest.lbMouseEmulationStatus.Text = "ON";
                Mousesettings.chkEmulateMouse.IsChecked = true;
                MouseSettingEnable(true);
            }

            for (int i = 0; i < 16; i++)
            {
                if (MouseSettingss[2] == Mousebtnval[i, 0] && MouseSettingss[3] == Mousebtnval[i, 1]) Mousesettings.cbHotkey.SelectedIndex = i;
                if (MouseSettingss[4] == Mousebtnval[i, 0] && MouseSettingss[5] == Mousebtnval[i, 1]) Mousesettings.cbLeftButton.SelectedIndex = i;
                if (MouseSettingss[6] == Mousebtnval[i, 0] && MouseSettingss[7] == Mousebtnval[i, 1]) Mousesettings.cbRightButton.SelectedIndex = i;
                if (MouseSettingss[8] == Mousebtnval[i, 0] && MouseSettingss[9] == Mousebtnval[i, 1]) Mousesettings.cbMiddleButton.SelectedIndex = i;
            }
            for (int i = 0; i < 3; i++)
            {
                if (MouseSettingss[10] == AxesVal[i]) Mousesettings.cbXAxis.SelectedIndex = i;
                if (MouseSettingss[11] == AxesVal[i]) Mousesettings.cbYAxis.SelectedIndex = i;
            }
            for (int i = 0; i < 2; i++)
            {
                if (MouseSettingss[12] == WheelEncodeVal[i]) Mousesettings.cbRotaryEncoder.SelectedIndex = i;
            }
            Mousesettings.sliderButtonSpeed.Value = Convert.ToDouble(MouseSettingss[13]);
        }

        /// <summary>
        /// Enables or disables all the mouse-mapping controls together, but only once the window
        /// has loaded.
        /// </summary>
        private void MouseSettingEnable(bool val)
        {
            if (this.IsLoaded)
            {
                Mousesettings.cbHotkey.IsEnabled = val;
                Mousesettings.cbLeftButton.IsEnabled = val;
                Mousesettings.cbRightButton.IsEnabled = val;
                Mousesettings.cbMiddleButton.IsEnabled = val;
                Mousesettings.cbRotaryEncoder.IsEnabled = val;
                Mousesettings.cbXAxis.IsEnabled = val;
                Mousesettings.cbYAxis.IsEnabled = val;
                Mousesettings.sliderButtonSpeed.IsEnabled = val;
                Mousesettings.btnSetDefaultButtonSetting.IsEnabled = val;
            }
        }

        /// <summary>
        /// DragMove needs the left button held, which is checked first. It returns when the button
        /// is released, and the saved ResizeMode is then restored.
        /// </summary>
        private void Wd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                ResizeMode tempResizeMode = this.ResizeMode;
                if (this.ResizeMode != ResizeMode.NoResize)
                {
                    this.ResizeMode = ResizeMode.NoResize;
                }
                this.UpdateLayout();
                this.DragMove();
                if (this.ResizeMode != tempResizeMode)
                {
                    this.ResizeMode = tempResizeMode;
                }
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Saves, then re-reads and shows the two flags; here only a value of exactly 1 checks each
        /// box.
        /// </summary>
        private void bttAp_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
            fw.GetParaM();
            SETTINGS.chkCombinedPedals.IsChecked = (fw.CombinedPedals == 1);
            SETTINGS.chkMSS2TSP.IsChecked = (fw.MSS2TSP == 1);
            MessageBox.Show("Saved!");
        }

        /// <summary>
        /// Saves before closing, whereas bttCL_Click closes without saving.
        /// </summary>
        private void bttok_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
            Close();
        }
        
        private void bttCL_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
