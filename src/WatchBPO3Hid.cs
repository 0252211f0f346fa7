/*
 * Talks to one USB HID device through a UsbHidPort. InitWatchBPSDK checks a key, wires the port's
 * events and creates a shared time-out timer; after that, callers read data with WriteCmd or push
 * settings with the Send methods. Every incoming report passes through Usb_OnDataRecieved into
 * ReceiveData, which appends payload bytes to dataAry and uses the FlagStruct flags, set by the
 * public methods, to decide what the bytes belong to. Reads are polled: WriteCmd sends a command,
 * waits until dataCount stops growing, then copies and resets the buffer. Settings use a
 * handshake: a Send method sends an opening command and spins, ReceiveData answers the device's
 * acknowledgement by starting a background thread that streams the payload, and the second
 * acknowledgement (or a time-out) ends the wait.
 */
using System;
using System.Text;
using System.Timers;
using WatchBPO3.UsbHid;
using WatchBPO3.Decode;
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Resources;
using WatchBPO3;

namespace WatchBPO3
{
    public class WatchBPO3Hid
    {
        #region Properties
        /// <summary>
        /// Created in the constructor but only configured and subscribed to in USBInit, so no
        /// reports are handled before InitWatchBPSDK succeeds.
        /// </summary>
        UsbHidPort usb;
        /// <summary>
        /// Static, so every instance shares it. SetMaxDataSize changes it, but the new size only
        /// takes effect when Initiation next allocates dataAry; the first buffer always uses the
        /// starting value.
        /// </summary>
        private static int MaxDataSize { get; set; } = 6500;    //default max value
        /// <summary>
        /// Receive buffer filled by GetByteNeedReceive at index dataCount with no bounds check. A
        /// response longer than the array throws inside ReceiveData, and Usb_OnDataRecieved
        /// discards that exception.
        /// </summary>
        byte[] dataAry = new byte[MaxDataSize];
        /// <summary>
        /// dataCount is the number of payload bytes buffered so far and the write position in
        /// dataAry. dataNo and dataSize are only used to work out the expected length of a
        /// casual-data response. byteArySize keeps the length returned by the last WriteCmd.
        /// </summary>
        int dataCount = 0, dataNo = 0, dataSize = 0, byteArySize = 0;
        /// <summary>
        /// Static. ReceiveData sets it once a response of a known length is complete, and
        /// Initiation resets it to None.
        /// </summary>
        private static CmdEnum CommandType = CmdEnum.None;
        /// <summary>
        /// Accepted values for InitWatchBPSDK's key; CheckKey compares against each entry with
        /// exact string equality.
        /// </summary>
        string[] keyAry = { "KEY_PLACEHOLDER_001", "KEY_PLACEHOLDER_002", "KEY_PLACEHOLDER_003", "KEY_PLACEHOLDER_004", "KEY_PLACEHOLDER_005"
                            , "KEY_PLACEHOLDER_006", "KEY_PLACEHOLDER_007", "KEY_PLACEHOLDER_008", "KEY_PLACEHOLDER_009", "KEY_PLACEHOLDER_010"
                            , "KEY_PLACEHOLDER_011", "KEY_PLACEHOLDER_012", "KEY_PLACEHOLDER_013", "KEY_PLACEHOLDER_014", "KEY_PLACEHOLDER_015"
                            , "KEY_PLACEHOLDER_016", "KEY_PLACEHOLDER_017", "KEY_PLACEHOLDER_018", "KEY_PLACEHOLDER_019", "KEY_PLACEHOLDER_020"
                            , "KEY_PLACEHOLDER_021", "KEY_PLACEHOLDER_022", "KEY_PLACEHOLDER_023", "KEY_PLACEHOLDER_024", "KEY_PLACEHOLDER_025"
                            , "KEY_PLACEHOLDER_026", "KEY_PLACEHOLDER_027", "KEY_PLACEHOLDER_028", "KEY_PLACEHOLDER_029", "KEY_PLACEHOLDER_030"
                            , "KEY_PLACEHOLDER_031", "KEY_PLACEHOLDER_032", "KEY_PLACEHOLDER_033", "KEY_PLACEHOLDER_034", "KEY_PLACEHOLDER_035"
                            , "KEY_PLACEHOLDER_036", "KEY_PLACEHOLDER_037", "KEY_PLACEHOLDER_038", "KEY_PLACEHOLDER_039", "KEY_PLACEHOLDER_040"
                            , "KEY_PLACEHOLDER_041", "KEY_PLACEHOLDER_042", "KEY_PLACEHOLDER_043", "KEY_PLACEHOLDER_044", "KEY_PLACEHOLDER_045"
                            , "KEY_PLACEHOLDER_046", "KEY_PLACEHOLDER_047", "KEY_PLACEHOLDER_048", "KEY_PLACEHOLDER_049", "KEY_PLACEHOLDER_050"
                            , "KEY_PLACEHOLDER_051", "KEY_PLACEHOLDER_052", "KEY_PLACEHOLDER_053", "KEY_PLACEHOLDER_054", "KEY_PLACEHOLDER_055"
                            , "KEY_PLACEHOLDER_056", "KEY_PLACEHOLDER_057", "KEY_PLACEHOLDER_058", "KEY_PLACEHOLDER_059", "KEY_PLACEHOLDER_060"
                            , "KEY_PLACEHOLDER_061", "KEY_PLACEHOLDER_062", "KEY_PLACEHOLDER_063", "KEY_PLACEHOLDER_064", "KEY_PLACEHOLDER_065"
                            , "KEY_PLACEHOLDER_066", "KEY_PLACEHOLDER_067", "KEY_PLACEHOLDER_068", "KEY_PLACEHOLDER_069", "KEY_PLACEHOLDER_070"
                            , "KEY_PLACEHOLDER_071", "KEY_PLACEHOLDER_072", "KEY_PLACEHOLDER_073", "KEY_PLACEHOLDER_074", "KEY_PLACEHOLDER_075"
                            , "KEY_PLACEHOLDER_076", "KEY_PLACEHOLDER_077", "KEY_PLACEHOLDER_078", "KEY_PLACEHOLDER_079", "KEY_PLACEHOLDER_080"
                            , "KEY_PLACEHOLDER_081", "KEY_PLACEHOLDER_082", "KEY_PLACEHOLDER_083", "KEY_PLACEHOLDER_084", "KEY_PLACEHOLDER_085"
                            , "KEY_PLACEHOLDER_086", "KEY_PLACEHOLDER_087", "KEY_PLACEHOLDER_088", "KEY_PLACEHOLDER_089", "KEY_PLACEHOLDER_090"
                            , "KEY_PLACEHOLDER_091", "KEY_PLACEHOLDER_092", "KEY_PLACEHOLDER_093", "KEY_PLACEHOLDER_094", "KEY_PLACEHOLDER_095"
                            , "KEY_PLACEHOLDER_096", "KEY_PLACEHOLDER_097", "KEY_PLACEHOLDER_098", "KEY_PLACEHOLDER_099", "KEY_PLACEHOLDER_100"
                            , "KEY_PLACEHOLDER_101", "KEY_PLACEHOLDER_102", "KEY_PLACEHOLDER_103", "KEY_PLACEHOLDER_104", "KEY_PLACEHOLDER_105"
                            , "KEY_PLACEHOLDER_106", "KEY_PLACEHOLDER_107", "KEY_PLACEHOLDER_108", "KEY_PLACEHOLDER_109", "KEY_PLACEHOLDER_110"
                            , "KEY_PLACEHOLDER_111", "KEY_PLACEHOLDER_112", "KEY_PLACEHOLDER_113", "KEY_PLACEHOLDER_114", "KEY_PLACEHOLDER_115"
                            , "KEY_PLACEHOLDER_116", "KEY_PLACEHOLDER_117", "KEY_PLACEHOLDER_118", "KEY_PLACEHOLDER_119", "KEY_PLACEHOLDER_120"
                            , "KEY_PLACEHOLDER_121", "KEY_PLACEHOLDER_122", "KEY_PLACEHOLDER_123", "KEY_PLACEHOLDER_124", "KEY_PLACEHOLDER_125"
                            , "KEY_PLACEHOLDER_126", "KEY_PLACEHOLDER_127", "KEY_PLACEHOLDER_128", "KEY_PLACEHOLDER_129", "KEY_PLACEHOLDER_130"
                            , "KEY_PLACEHOLDER_131", "KEY_PLACEHOLDER_132", "KEY_PLACEHOLDER_133", "KEY_PLACEHOLDER_134", "KEY_PLACEHOLDER_135"
                            , "KEY_PLACEHOLDER_136", "KEY_PLACEHOLDER_137", "KEY_PLACEHOLDER_138", "KEY_PLACEHOLDER_139", "KEY_PLACEHOLDER_140"
                            , "KEY_PLACEHOLDER_141", "KEY_PLACEHOLDER_142", "KEY_PLACEHOLDER_143", "KEY_PLACEHOLDER_144", "KEY_PLACEHOLDER_145"
                            , "KEY_PLACEHOLDER_146", "KEY_PLACEHOLDER_147", "KEY_PLACEHOLDER_148", "KEY_PLACEHOLDER_149", "KEY_PLACEHOLDER_150"
                            , "KEY_PLACEHOLDER_151", "KEY_PLACEHOLDER_152", "KEY_PLACEHOLDER_153", "KEY_PLACEHOLDER_154", "KEY_PLACEHOLDER_155"
                            , "KEY_PLACEHOLDER_156", "KEY_PLACEHOLDER_157", "KEY_PLACEHOLDER_158", "KEY_PLACEHOLDER_159", "KEY_PLACEHOLDER_160"
                            , "KEY_PLACEHOLDER_161", "KEY_PLACEHOLDER_162", "KEY_PLACEHOLDER_163", "KEY_PLACEHOLDER_164", "KEY_PLACEHOLDER_165"
                            , "KEY_PLACEHOLDER_166", "KEY_PLACEHOLDER_167", "KEY_PLACEHOLDER_168", "KEY_PLACEHOLDER_169", "KEY_PLACEHOLDER_170"
                            , "KEY_PLACEHOLDER_171", "KEY_PLACEHOLDER_172", "KEY_PLACEHOLDER_173", "KEY_PLACEHOLDER_174", "KEY_PLACEHOLDER_175"
                            , "KEY_PLACEHOLDER_176", "KEY_PLACEHOLDER_177", "KEY_PLACEHOLDER_178", "KEY_PLACEHOLDER_179", "KEY_PLACEHOLDER_180"
                            , "KEY_PLACEHOLDER_181", "KEY_PLACEHOLDER_182", "KEY_PLACEHOLDER_183", "KEY_PLACEHOLDER_184", "KEY_PLACEHOLDER_185"
                            , "KEY_PLACEHOLDER_186", "KEY_PLACEHOLDER_187", "KEY_PLACEHOLDER_188", "KEY_PLACEHOLDER_189", "KEY_PLACEHOLDER_190"
                            , "KEY_PLACEHOLDER_191", "KEY_PLACEHOLDER_192", "KEY_PLACEHOLDER_193", "KEY_PLACEHOLDER_194", "KEY_PLACEHOLDER_195"
                            , "KEY_PLACEHOLDER_196", "KEY_PLACEHOLDER_197", "KEY_PLACEHOLDER_198", "KEY_PLACEHOLDER_199", "KEY_PLACEHOLDER_200"};

        /// <summary>
        /// Both events are raised with BeginInvoke, so subscribers run asynchronously and not on
        /// the thread that reported the device change.
        /// </summary>
        public event EventHandler SpecifiedDeviceRemoved;
        public event EventHandler SpecifiedDeviceArrived;
        #endregion
        public WatchBPO3Hid()
        {
            usb = new UsbHidPort();
        }

        /// <summary>
        /// Becomes true on the first report whose third byte is 0x06. It is cleared only when the
        /// specified device is removed.
        /// </summary>
        public bool CanCommunication { get; private set; }

        #region Initiation
        /// <summary>
        /// A key that matches no keyAry entry throws NotValidKeyException before anything is wired.
        /// On success, the port is configured and a 5000 ms timer is created but not started;
        /// StartTimeOut and ReceiveData start it later. Every method that touches the timer
        /// therefore needs this call first.
        /// </summary>
        public void InitWatchBPSDK(string key)
        {
            if (CheckKey(key))
            {
                USBInit();
                timer = new System.Timers.Timer();
                timer.Elapsed += Timer_Elapsed;
                timer.Interval = 5000;
            }
            else throw new NotValidKeyException("The key is not valid.");
        }

        /// <summary>
        /// Linear scan using string ==, which compares by value; a null key matches no entry and
        /// returns false.
        /// </summary>
        private bool CheckKey(string key)
        {
            for (int i = 0; i < keyAry.Length; i++)
            {
                if (key == keyAry[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Static, so a later InitWatchBPSDK call on any instance replaces the timer that all
        /// instances use.
        /// </summary>
        private static System.Timers.Timer timer;
        /// <summary>
        /// Runs on a thread-pool thread when the interval passes without being restarted. Disabling
        /// the timer makes it fire once per start rather than repeating, and the raised isTimeOut
        /// flag is what ends the Send methods' spin waits.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Flags.isTimeOut = true;
            timer.Enabled = false;
        }

        /// <summary>
        /// Start a set job's time-out afresh.
        /// </summary>
        private void StartTimeOut()
        {
            // Stopping first makes Start count the full interval again. Clearing the flag in
            // between discards a time-out left over from an earlier job.
            timer.Stop();
            Flags.isTimeOut = false;
            timer.Start();
        }

        /// <summary>
        /// The port is set to vendor 0x04B4 and product 0x5500, and only the specified-device
        /// arrival and removal events and received data are acted on. Empty handlers are attached
        /// to the general arrival, removal and send events.
        /// </summary>
        private void USBInit()
        {
            usb.ProductId = 0x5500;
            usb.VendorId = 0x04B4;
            usb.OnSpecifiedDeviceArrived += Usb_OnSpecifiedDeviceArrived;
            usb.OnSpecifiedDeviceRemoved += Usb_OnSpecifiedDeviceRemoved;
            usb.OnDataRecieved += Usb_OnDataRecieved;
            usb.OnDeviceArrived += delegate { };
            usb.OnDeviceRemoved += delegate { };
            usb.OnDataSend += delegate { };
        }
        #endregion

        #region Events
        /// <summary>
        /// USB will receive the data when head is connected.
        /// </summary>
        private void Usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            // Any exception from parsing, such as a short report indexed past its end or a full
            // dataAry, is swallowed, so the report is dropped and the time-out is left to notice
            // missing data.
            try
            {
                ReceiveData(args.data);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// USB will announce the source which triggers event when the specified device is removed.
        /// </summary>
        private void Usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            // The event is raised first. After that, the link is marked unusable and the receive
            // buffer and CommandType are reset, so a half-received response is discarded.
            SpecifiedDeviceRemoved?.BeginInvoke(this, new EventArgs(), null, null);
            RemoveDevice();
            Initiation();
        }
        /// <summary>
        /// USB will announce the source which triggers event when the specified device is connected.
        /// </summary>
        private void Usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            SpecifiedDeviceArrived?.BeginInvoke(this, new EventArgs(), null, null);
        }
        #endregion

        /// <summary>
        /// Remove the device.
        /// </summary>
        private void RemoveDevice()
        {
            CanCommunication = false;
        }

        /// <summary>
        /// Forwards the window handle to the port unchanged.
        /// </summary>
        public void RegisterHandle(IntPtr Handle)
        {
            usb.RegisterHandle(Handle);
        }

        /// <summary>
        /// Forwards the window message by reference to the port.
        /// </summary>
        public void ParseMessages(ref Message m)
        {
            usb.ParseMessages(ref m);
        }

        /// <summary>
        /// Append the payload bytes of a received report to the data buffer.
        /// </summary>
        /// <param name="RawDataByteAry">Raw report whose second byte gives the payload length.</param>
        private void GetByteNeedReceive(byte[] RawDataByteAry)
        {
            // Payload length is taken from the second report byte: a value 0xF1 to 0xF9 means 1 to
            // 9 payload bytes starting at index 2. For example, 0xF3 appends raw bytes 2, 3 and 4
            // and adds 3 to dataCount. Any other value appends nothing.
            string header = string.Empty;

            for (int i = 1; i < 10; i++)
            {
                header = "F" + i;
                if(string.Format("{0:X2}", RawDataByteAry[1]) == header)
                {
                    // At most one value of i can match, so at most one copy runs per report.
                    for (int j = 2; j < i + 2; j++)
                    {
                        dataAry[dataCount] = RawDataByteAry[j];
                        dataCount++;
                    }
                }
            }
        }
        /// <summary>
        /// Reset the command type and the data buffer.
        /// </summary>
        private void Initiation()
        {
            // Resets the parse state for the next response. dataAry gets a fresh array of the
            // current MaxDataSize, which also clears dataAry[0], the byte ReceiveData checks to
            // accept continuation reports.
            CommandType = CmdEnum.None;
            dataAry = new byte[MaxDataSize];
            dataCount = 0;
        }

        /// <summary>
        /// To receive the data from USB while connecting with the head.
        /// </summary>
        /// <param name="rawDataByteAry">Raw Data</param>
        private void ReceiveData(byte[] rawDataByteAry)
        {
            //the condition for judging if it is a time out
            timer.Enabled = false;
            // Every report restarts the time-out. While any send job or a memo read is pending the
            // window is 8000 ms, otherwise 5000 ms. Because the send flags are cleared further
            // down in this same call, only the acknowledging report itself gets the longer window.
            if (Flags.SendABPSetting || Flags.SendIDAndClearData || Flags.SendPCDateTime || Flags.ReadMemoData || Flags.SendFiveScheduleSetting || Flags.SendSerialNumber)
                timer.Interval = 8000;
            else
                timer.Interval = 5000;
            timer.Enabled = true;

            // A third byte of 0x06 marks an acknowledgement or the first report of a response. Its
            // payload is buffered like any other, so the 0x06 lands at dataAry[0] when the buffer
            // is empty, which lets the else-if branch accept the reports that follow.
            if (rawDataByteAry[2] == 0x06)
            {
                if (!CanCommunication)
                    CanCommunication = true;
                //In only receiving situation
                GetByteNeedReceive(rawDataByteAry);
                // CheckData is raised here and lowered as soon as a continuation report arrives,
                // so it is only true between a read's first report and its second.
                if (Flags.ReadUsualData || Flags.ReadDiagnosticData || Flags.ReadABPData || Flags.ReadMemoData || Flags.ReadFiveScheduleSetting)
                    Flags.CheckData = true;

                #region Set-info class
                // Each send job follows the same pattern. The public method raises its Send flag
                // and sends an opening command, and on the device's acknowledgement the flag is
                // swapped for a private job flag and the payload is streamed on a background
                // thread. The background thread lets this handler return while the payload is
                // written.
                if (Flags.SendPCDateTime)
                {
                    Flags.SendPCDateTime = false;
                    setDatetimeFlag = true;
                    Thread SendTimeThread = new Thread(new ThreadStart(SendSetTimeCommand));
                    SendTimeThread.IsBackground = true;
                    SendTimeThread.Start();
                }
                // The report that starts the job counts as 1, so the finish flag is set on the
                // next 0x06 report (count 2), which the spinning SendPCDateTime is waiting for. A
                // time-out there clears the flag and count instead.
                if (setDatetimeFlag)
                {
                    setDatetimeCount++;
                    if (setDatetimeCount > 1)
                    {
                        setDatetimeFlag = false;
                        setDatetimeCount = 0;
                        setDatetimeFinish = true;
                    }
                }

                // Same handshake for the ID and clear-data job; setIDFinish releases
                // SendIDAndClearData.
                if (Flags.SendIDAndClearData)
                {
                    Flags.SendIDAndClearData = false;
                    setIDFlag = true;
                    Thread SendIDThread = new Thread(new ThreadStart(SendSetIDCommand));
                    SendIDThread.IsBackground = true;
                    SendIDThread.Start();
                }
                // Finishes on the second 0x06 report, counting the one that started the thread.
                if (setIDFlag)
                {
                    setIDOrClearDataCount++;
                    if (setIDOrClearDataCount > 1)
                    {
                        setIDFlag = false;
                        setIDOrClearDataCount = 0;
                        setIDFinish = true;
                    }
                }

                // Same handshake for the ABP settings job; setABPDataFinish releases
                // SendABPSetting.
                if (Flags.SendABPSetting)
                {
                    Flags.SendABPSetting = false;
                    setABPDataFlag = true;
                    Thread SendABPThread = new Thread(new ThreadStart(SendSetABPCommand));
                    SendABPThread.IsBackground = true;
                    SendABPThread.Start();
                }
                if (setABPDataFlag)
                {
                    setABPDataCount++;
                    if (setABPDataCount > 1)
                    {
                        setABPDataFlag = false;
                        setABPDataCount = 0;
                        setABPDataFinish = true;
                    }
                }

                // Same handshake for the schedule job; set5ScheduleDataFinish releases
                // Send5ScheduleSetting.
                if (Flags.SendFiveScheduleSetting)
                {
                    Flags.SendFiveScheduleSetting = false;
                    setFiveScheduleFlag = true;
                    Thread Send5ScheduleThread = new Thread(new ThreadStart(SendSet5ScheduleCommand));
                    Send5ScheduleThread.IsBackground = true;
                    Send5ScheduleThread.Start();
                }
                if (setFiveScheduleFlag)
                {
                    set5ScheduleDataCount++;
                    if (set5ScheduleDataCount > 1)
                    {
                        setFiveScheduleFlag = false;
                        set5ScheduleDataCount = 0;
                        set5ScheduleDataFinish = true;
                    }
                }
                #endregion
            }
            else if (dataAry[0] == 0x06)
            {
                Flags.CheckData = false;
                GetByteNeedReceive(rawDataByteAry);

                // A 33-byte response counts as an ID only if CheckCommand also finds the expected
                // bytes from index 23 on.
                if (dataCount == 33 && CheckCommand() == CmdEnum.ReadID)
                {
                    CommandType = CmdEnum.ReadID;
                }
                // Every 13-byte response is claimed by the first pending read flag in the order
                // BPM setting, ABP setting, memo, ABP data, and only that flag is cleared. With
                // none pending, it is taken as the device version.
                if (dataCount == 13)
                {
                    if (Flags.ReadBPMSetting)
                    {
                        CommandType = CmdEnum.ReadBPMSetting;
                        Flags.ReadBPMSetting = false;
                    }
                    else if (Flags.ReadABPSetting)
                    {
                        CommandType = CmdEnum.ReadABPSetting;
                        Flags.ReadABPSetting = false;
                    }
                    else if (Flags.ReadMemoData)
                    {
                        CommandType = CmdEnum.ReadMemoData;
                        Flags.ReadMemoData = false;
                    }
                    else if (Flags.ReadABPData)
                    {
                        CommandType = CmdEnum.ReadABPData;
                        Flags.ReadABPData = false;
                    }
                    else
                    {
                        CommandType = CmdEnum.RequestDeviceVer;
                    }
                }
                // A 17-byte response is taken as the device date/time only if CheckCommand finds
                // the expected header bytes at index 7.
                if (dataCount == 17 && CheckCommand() == CmdEnum.ReadDeviceDateTime)
                {
                    CommandType = CmdEnum.ReadDeviceDateTime;
                }
                // The expected length is known once byte 7 has arrived. If dataAry[7] is zero, the
                // length is 16 plus 7 bytes per record, with the record count derived from
                // dataAry[1]. For example, dataAry[1] = 5 gives dataNo 3 and dataSize 16 + 4 × 7 =
                // 44. Any other value fixes the length at 1766.
                if (Flags.ReadUsualData && dataCount > 7)
                {
                    if (dataAry[7] == 0x00)
                    {
                        dataNo = dataAry[1] - 2;
                        dataSize = 16 + (dataNo + 1) * 7;
                    }
                    else dataSize = 1766;

                    // Exact equality is used, so a response that jumps past dataSize in one report
                    // is never marked complete.
                    if (dataCount == dataSize)
                    {
                        CommandType = CmdEnum.ReadCasualData;
                        dataSize = 0;
                        Flags.ReadUsualData = false;
                    }
                }
                if (Flags.ReadDiagnosticData && dataCount == 422)
                {
                    CommandType = CmdEnum.ReadDiagnosticData;
                    Flags.ReadDiagnosticData = false;
                }
                // Schedule settings and serial number both complete at 21 bytes; only the pending
                // flag decides which one applies.
                if (Flags.ReadFiveScheduleSetting && dataCount == 21)
                {
                    CommandType = CmdEnum.ReadFiveScheduleSetting;
                    Flags.ReadFiveScheduleSetting = false;
                }
                if (Flags.ReadSerialNumber && dataCount == 21)
                {
                    CommandType = CmdEnum.ReadSerialNumber;
                    Flags.ReadSerialNumber = false;
                }
             
            }
            // A report that arrives after the timer fired but before the caller saw it cancels
            // that time-out.
            Flags.isTimeOut = false;
        }

        /// <summary>
        /// Returns None unless the buffered bytes match a known marker. For 33 bytes the bytes from
        /// index 23 are compared in order against DeviceVer, and for 17 bytes the bytes from index
        /// 7 against DateTimeHeader. Each loop stops at the first mismatch, and the result is
        /// assigned inside the loop after a byte matches. An index past the buffer falls into the
        /// empty catch and leaves None.
        /// </summary>
        private CmdEnum CheckCommand()
        {
            CmdEnum cmdEnum = CmdEnum.None;
            byte[] DeviceVer = { 0x2C, 0x30, 0x35, 0x2E, 0x30, 0x30, 0x0D, 0x0A };
            byte[] DateTimeHeader = { 0x32, 0x30 };
            try
            {
                switch (dataCount)
                {
                    case 13: cmdEnum = CmdEnum.RequestDeviceVer; break;
                    case 33:
                        int DeviceVerIndex = 23;
                        for (int i = 0; i < DeviceVer.Length; i++)
                        {
                            if (dataAry[DeviceVerIndex] != DeviceVer[i]) break;
                            cmdEnum = CmdEnum.ReadID;
                            DeviceVerIndex++;
                        }
                        break;
                    case 17:
                        int DateTimeHeaderIndex = 7;
                        for (int i = 0; i < DateTimeHeader.Length; i++)
                        {
                            if (dataAry[DateTimeHeaderIndex] != DateTimeHeader[i]) break;
                            cmdEnum = CmdEnum.ReadDeviceDateTime;
                            DateTimeHeaderIndex++;
                        }
                        break;
                    default: break;
                }
            }
            catch(Exception) { }

            return cmdEnum;
        }
        /// <summary>
        /// For SendPCDateTime()
        /// </summary>
        private void SendSetTimeCommand()
        {
            // Fourteen ASCII digit bytes are built from the local clock: month at 0–1, day at 2–3,
            // the year's last two digits at 4–5, two fixed bytes at 6–7, then hour, minute and
            // second at 8–13. The {0:00} format pads each field to two digits, so 9 o'clock
            // becomes the characters '0' and '9'.
            byte[] dataByte = new byte[14];
            dataByte[6] = 0x32;
            dataByte[7] = 0x30;
            byte[] writeBuffer = { 0x00, 0x07, 0, 0, 0, 0, 0, 0, 0 };
            char[] year = DateTime.Now.Year.ToString().ToCharArray();
            dataByte[4] = Convert.ToByte(year[2]);
            dataByte[5] = Convert.ToByte(year[3]);
            char[] month = string.Format("{0:00}", DateTime.Now.Month).ToCharArray();
            dataByte[0] = Convert.ToByte(month[0]);
            dataByte[1] = Convert.ToByte(month[1]);
            char[] day = string.Format("{0:00}", DateTime.Now.Day).ToCharArray();
            dataByte[2] = Convert.ToByte(day[0]);
            dataByte[3] = Convert.ToByte(day[1]);
            char[] hour = string.Format("{0:00}", DateTime.Now.Hour).ToCharArray();
            dataByte[8] = Convert.ToByte(hour[0]);
            dataByte[9] = Convert.ToByte(hour[1]);
            char[] minute = string.Format("{0:00}", DateTime.Now.Minute).ToCharArray();
            dataByte[10] = Convert.ToByte(minute[0]);
            dataByte[11] = Convert.ToByte(minute[1]);
            char[] second = string.Format("{0:00}", DateTime.Now.Second).ToCharArray();
            dataByte[12] = Convert.ToByte(second[0]);
            dataByte[13] = Convert.ToByte(second[1]);

            // Calculate SUM
            byte sumByte = 0;
            // A byte sum that wraps modulo 256; for example, bytes totalling 0x23A leave 0x3A.
            for (int i = 0; i < 14; i++)
                sumByte += dataByte[i];

            Encoding asc = Encoding.ASCII;
            // X2 always yields two uppercase hex digits, so sumChar holds the high digit then the
            // low digit.
            char[] sum = string.Format("{0:X2}", sumByte).ToCharArray();
            char[] sumChar = { sum[sum.Length - 2], sum[sum.Length - 1] };
            byte[] sumAry = asc.GetBytes(sumChar);

            // Two reports of 7 bytes each carry all 14 data bytes: i = 0 sends bytes 0–6 and i = 1
            // sends bytes 7–13, each at report positions 2–8 behind 0x00 and 0x07.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 2; j < 9; j++)
                {
                    writeBuffer[j] = dataByte[i * 7 + j - 2];
                }
                usb.SpecifiedDevice.SendData(writeBuffer);
            }

            // The checksum digits are sent low digit first: a sum of 0x3A goes out as 'A' then
            // '3'. Initiation then clears the buffer so the next acknowledgement starts a fresh
            // response.
            writeBuffer = new byte[9] { 0x00, 0x02, sumAry[1], sumAry[0], 0x00, 0x00, 0x00, 0x00, 0x00 };
            usb.SpecifiedDevice.SendData(writeBuffer);
            Initiation();
        }

        /// <summary>
        /// For SendIDAndClearData()
        /// </summary>
        private void SendSetIDCommand()
        {
            // The payload comes from Command.ClearDataAndSetID, which SendIDAndClearData fills
            // before the opening command. The four full reports carry bytes 0–27, seven at a time.
            byte[] writePCBuffer = Command.ClearDataAndSetID;
            byte[] writeBuffer = new byte[9];
            writeBuffer[0] = 0x00;
            writeBuffer[1] = 0x07;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 2; j < 9; j++)
                {
                    writeBuffer[j] = writePCBuffer[i * 7 + j - 2];
                }
                usb.SpecifiedDevice.SendData(writeBuffer);
            }
            // A fifth report marked 0x03 carries payload bytes 28–33 in positions 2–7, with
            // position 8 zeroed.
            writeBuffer[1] = 0x03;
            writeBuffer[8] = 0;
            for (int i = 2, j = 28; i < 8; i++, j++)
            {
                writeBuffer[i] = writePCBuffer[j];
            }
            usb.SpecifiedDevice.SendData(writeBuffer);

            // Blocks for 10 ms, since the condition is never true, before the last report. That
            // report reuses the previous buffer with positions 2–4 zeroed, and positions 5–7 still
            // hold payload bytes 31–33.
            SpinWait.SpinUntil(() => false, 10);

            writeBuffer[2] = 0x00;
            writeBuffer[3] = 0x00;
            writeBuffer[4] = 0x00;
            usb.SpecifiedDevice.SendData(writeBuffer);
            Initiation();
        }
        /// <summary>
        /// For SendABPSetting()
        /// </summary>
        private void SendSetABPCommand()
        {
            // Streams the 13 bytes prepared by Command.SetABPSettingByteAry: bytes 0–6 in a report
            // marked 0x07, then bytes 7–12 in one marked 0x06 with position 8 zeroed.
            byte[] writeBuffer = new byte[9];
            writeBuffer[0] = 0x00;
            writeBuffer[1] = 0x07;

            for (int j = 2; j < 9; j++)
            {
                writeBuffer[j] = Command.ABPSettingByteAry[j - 2];
            }
            usb.SpecifiedDevice.SendData(writeBuffer);
            writeBuffer[1] = 0x06;
            writeBuffer[8] = 0;
            for (int j = 2; j < 8; j++)
            {
                writeBuffer[j] = Command.ABPSettingByteAry[j + 5];
            }
            usb.SpecifiedDevice.SendData(writeBuffer);
        }

        /// <summary>
        /// Returns a 22-byte field padded with 0x30 and overwritten from the start with the
        /// converted ID bytes, stopping at the first zero byte. The converted ID must fit in 22
        /// bytes before any zero byte, or the copy throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] SetIDByte(string ID)
        {
            byte[] IDAry = new byte[22];
            byte[] setValueByte = FormatTransfer.StringToByte(ID);
            for (int j = 0; j < IDAry.Length; j++)
                IDAry[j] = 0x30;
            for (int j = 0; j < setValueByte.Length; j++)
            {
                if (setValueByte[j] == 0) break;
                IDAry[j] = setValueByte[j];
            }

            return IDAry;
        }

        /// <summary>
        /// Names the requests WriteCmd can send and the responses ReceiveData recognises.
        /// ReadABPDataE315 can be sent but is never assigned to CommandType by ReceiveData.
        /// </summary>
        public enum CmdEnum
        {
            None, 
            ReadID, 
            RequestDeviceVer, 
            ReadCasualData, 
            ReadDiagnosticData, 
            ReadABPDataE315, 
            ReadABPData, 
            ReadMemoData, 
            ReadDeviceDateTime, 
            ReadBPMSetting, 
            ReadABPSetting, 
            ReadFiveScheduleSetting,
            ReadSerialNumber
        }

        /// <summary>
        /// Held in the Flags field. Because it is a struct field rather than a property,
        /// assignments such as Flags.CheckData = false change the stored flags directly. The public
        /// methods set the request flags, ReceiveData clears them, and isTimeOut is shared with the
        /// timer callback.
        /// </summary>
        struct FlagStruct
        {
            public bool SendIDAndClearData;
            public bool SendPCDateTime;
            public bool SendABPSetting;
            public bool ReadBPMSetting;
            public bool ReadABPSetting;
            public bool ReadUsualData;
            public bool ReadDiagnosticData;
            public bool ReadABPData;
            public bool ReadMemoData;
            public bool CheckData;
            public bool ReadFiveScheduleSetting;
            public bool SendFiveScheduleSetting;
            public bool ReadSerialNumber;
            public bool SendSerialNumber;
            public bool isTimeOut;
        }

        /// <summary>
        /// Command to write.
        /// </summary>
        /// <returns>Command write buffer.</returns>
        public byte[] WriteCmd(CmdEnum commandType)
        {
            // Clearing dataCount and the first two buffer bytes before sending makes ReceiveData
            // ignore continuation reports until the new response's first 0x06 report arrives.
            dataCount = 0;
            dataAry[0] = 0x00;
            dataAry[1] = 0x00;
            Flags.CheckData = false;
            try
            {
                // Starting at -1 guarantees at least one 200 ms wait even when nothing arrives.
                int sumFlag = -1;

                // Command types without a case, such as None, send nothing but still wait and
                // return whatever is buffered.
                switch (commandType)
                {
                    case CmdEnum.ReadID: usb.SpecifiedDevice.SendData(Command.DoCommand(0x24)); break;
                    case CmdEnum.RequestDeviceVer: usb.SpecifiedDevice.SendData(Command.DoCommand(0x3E)); break;
                    case CmdEnum.ReadDeviceDateTime: usb.SpecifiedDevice.SendData(Command.DoCommand(0x26)); break;
                    case CmdEnum.ReadCasualData: usb.SpecifiedDevice.SendData(Command.DoCommand(0x28)); break;
                    case CmdEnum.ReadDiagnosticData: usb.SpecifiedDevice.SendData(Command.DoCommand(0x29)); break;
                    case CmdEnum.ReadABPDataE315: usb.SpecifiedDevice.SendData(Command.DoCommand(0x40)); break;
                    case CmdEnum.ReadABPData: usb.SpecifiedDevice.SendData(Command.DoCommand(0x30)); break;

                    case CmdEnum.ReadBPMSetting: usb.SpecifiedDevice.SendData(Command.DoCommand(0xF0)); break;
                    case CmdEnum.ReadABPSetting: usb.SpecifiedDevice.SendData(Command.DoCommand(0xF2)); break;
                    case CmdEnum.ReadMemoData: usb.SpecifiedDevice.SendData(Command.DoCommand(0x31)); break;
                    case CmdEnum.ReadFiveScheduleSetting: usb.SpecifiedDevice.SendData(Command.DoCommand(0xF4)); break;
                    case CmdEnum.ReadSerialNumber: usb.SpecifiedDevice.SendData(Command.DoCommand(0xF8)); break;
                }

                // Waits in 200 ms steps until a step passes with no new bytes. If nothing arrives,
                // the loop ends after one step and returns an empty array. Growth continues only
                // while the handler keeps appending on another thread.
                while (sumFlag != dataCount)
                {
                    sumFlag = dataCount;
                    SpinWait.SpinUntil(() => false, 200);
                }
                
            }
            catch (NullReferenceException) { }
            // The result is a copy of the buffered bytes. Initiation then discards the buffer and
            // resets CommandType, so any CommandType recognised for this response is cleared
            // before returning.
            byte[] returnData = new byte[dataCount];
            Array.Copy(dataAry, 0, returnData, 0, dataCount);
            byteArySize = dataCount;
            Initiation();
            return returnData;
        }
        
        /// <summary>
        /// Send PC date/time to the device.
        /// </summary>
        public bool SendPCDateTime()
        {
            // Order matters: the flag must be set before the opening command so the
            // acknowledgement starts SendSetTimeCommand. The timer is restarted just before
            // sending so the job gets a full time-out window.
            Flags.SendPCDateTime = true;
            StartTimeOut();
            usb.SpecifiedDevice.SendData(Command.DoCommand(0x27));
            // The first wait is a fixed 200 ms pause, since its condition is always false. The
            // second spins until ReceiveData reports the second acknowledgement or Timer_Elapsed
            // raises isTimeOut. Neither can happen on this thread, so the call blocks until
            // another thread acts.
            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(()=> { return (setDatetimeFinish || Flags.isTimeOut);});

            // On time-out the job's flag, counter and private flag are reset so the next send
            // starts clean, and false is returned.
            if (Flags.isTimeOut)
            {
                Flags.isTimeOut = false;
                Flags.SendPCDateTime = false;
                setDatetimeCount = 0;
                setDatetimeFlag = false;
                return false;
            }

            // Clearing the finish flag lets the next date/time send wait again instead of
            // returning at once.
            setDatetimeFinish = false;
            return true;
        }
        /// <summary>
        /// Send ABP settings to the device.
        /// </summary>
        public bool SendABPSetting(ABPSetting abpsetting)
        {
            Flags.SendABPSetting = true;
            // The settings bytes are stored in Command before the flag can be acted on, so
            // SendSetABPCommand streams the new values.
            Command.SetABPSettingByteAry(abpsetting);
            StartTimeOut();
            usb.SpecifiedDevice.SendData(Command.DoCommand(0xF3));
            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() =>
            {
                return (setABPDataFinish || Flags.isTimeOut);
            });

            // On time-out the ABP job state is reset and false is returned; on success the finish
            // flag is cleared for the next call.
            if (Flags.isTimeOut)
            {
                Flags.isTimeOut = false;
                Flags.SendABPSetting = false;
                setABPDataCount = 0;
                setABPDataFlag = false;
                return false;
            }

            setABPDataFinish = false;
            return true;
        }

        private static void SetMaxDataSize(int dataNumber)
        {
            // Sizes the buffer at 32 bytes per record plus 34; for example, 200 records give 6434
            // bytes. Only later Initiation calls use the new size.
            MaxDataSize = dataNumber * 32 + 34;
        }

        /// <summary>
        /// Send ID and clear data to the device.
        /// </summary>
        public bool SendIDAndClearData(string ID, bool clearCasual, bool clearDiag, bool clearABP, bool clearMemo)
        {
            Flags.SendIDAndClearData = true;
            // The ID is padded to 22 bytes and combined with the four clear options in Command
            // before the 0x23 opening command. SendSetIDCommand streams that buffer once the
            // device acknowledges.
            Command.SetClearDataAndSetID(SetIDByte(ID), clearCasual, clearDiag, clearABP, clearMemo);
            StartTimeOut();
            usb.SpecifiedDevice.SendData(Command.DoCommand(0x23));
            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() =>
            {
                return (setIDFinish || Flags.isTimeOut);
            });

            // On time-out the ID job state is reset and false is returned; on success setIDFinish
            // is cleared for the next call.
            if (Flags.isTimeOut)
            {
                Flags.isTimeOut = false;
                Flags.SendIDAndClearData = false;
                setIDOrClearDataCount = 0;
                setIDFlag = false;
                return false;
            }

            setIDFinish = false;
            return true;
        }
        /// <summary>
        /// Send max 5 times schedule to the device.
        /// </summary>
        public bool Send5ScheduleSetting(ABPM_5ScheduleObj fiveSchedule)
        {
            // The schedule buffer is prepared before the flag is raised, so it is ready before the
            // acknowledgement starts SendSet5ScheduleCommand.
            Command.SetABPSetBuffer(fiveSchedule);
            Flags.SendFiveScheduleSetting = true;
            StartTimeOut();
            usb.SpecifiedDevice.SendData(Command.DoCommand(0xF5));
            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() =>
            {
                return (set5ScheduleDataFinish || Flags.isTimeOut);
            });

            // On time-out the schedule job state is reset and false is returned; on success the
            // finish flag is cleared for the next call.
            if (Flags.isTimeOut)
            {
                Flags.isTimeOut = false;
                Flags.SendFiveScheduleSetting = false;
                set5ScheduleDataCount = 0;
                setFiveScheduleFlag = false;
                return false;
            }

            set5ScheduleDataFinish = false;
            return true;
        }
        private void SendSet5ScheduleCommand()
        {
            // Streams the first 21 bytes of Command.ABPSetBuffer as three 7-byte reports marked
            // 0x07, then clears the receive buffer for the device's reply.
            byte[] writePCBuffer = Command.ABPSetBuffer;
            byte[] writeBuffer = new byte[9];
            writeBuffer[0] = 0x00;
            writeBuffer[1] = 0x07;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 2; j < 9; j++)
                {
                    writeBuffer[j] = writePCBuffer[i * 7 + j - 2];
                }
                usb.SpecifiedDevice.SendData(writeBuffer);
            }
            Initiation();
        }


        #region Properties Flag
        /// <summary>
        /// Shared by the calling thread that spins in the Send methods, the report handler, the
        /// sender threads and the timer callback. Each send job uses its own counter, finish flag
        /// and job flag, which ReceiveData sets and the matching Send method clears.
        /// </summary>
        private FlagStruct Flags;
        private int setDatetimeCount;
        private int setIDOrClearDataCount;
        private int setABPDataCount;
        private int set5ScheduleDataCount;
        private int setSNDataCount;
        private bool setDatetimeFinish;
        private bool setIDFinish;
        private bool setABPDataFinish;
        private bool setSNFinish;
        private bool setDatetimeFlag;
        private bool setIDFlag;
        private bool setABPDataFlag;
        private bool setFiveScheduleFlag;
        private bool set5ScheduleDataFinish;
        private bool setSNFlag;
        #endregion
    }
}
