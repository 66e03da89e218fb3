/*
 * Talks to a serial device through one shared SerialPort owned by a process-wide instance, and
 * lists the host's COM ports through WMI with a plain port-name fallback. Connect must run first:
 * it opens the port at fixed settings and sets the 5000 ms timeouts that the read loops depend on.
 * Commands go out as raw bytes through WriteBytes. Replies come back byte by byte as three-byte
 * frames (error code, monitor status, prompt character) wrapped in BelsafenResponse. Callers test
 * each frame for a ready or a not-recognized prompt and get an ApplicationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Text;
using Alpha.Controllers.GarveNia;
using Observables;

namespace Belsafen.Serial
{
    public class GarveNia2 : ObservableBase
    {
        #region Singleton Class Code 

        #region Singleton's Private Methods
        // Singleton instance declaration.
        private static GarveNia2 instance = null;

        // Singleton's contructor is declared to be private so no other code can create instances of this object.
        private GarveNia2()
        {
        }
        #endregion


        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so all callers share one port and one connection state.
        /// </summary>
        public static GarveNia2 GetInstance()
        {
            if (instance == null)
            {
                instance = new GarveNia2();
            }

            return instance;
        }
        #endregion



        #region Class Fields / Properties

        object serialPort;
        /// <summary>
        /// Creates the SerialPort lazily on first use and keeps it in an object-typed field. Every
        /// member then works on that one port, and the cast back to SerialPort is always valid.
        /// </summary>
        private SerialPort GetSerialPort()
        {
            if (this.serialPort == null)
            {
                serialPort = new SerialPort();
            }
            return (SerialPort)serialPort;
        }

        
        // Method to return the list of Serial Ports that are currently available on the host computer.
        public static string[] ListPortNames() { return SerialPort.GetPortNames(); }


        /// <summary>
        /// Keys are the port names the OS reports, and every value starts as null.
        /// FindPortDescriptions then overwrites these values with device descriptions.
        /// </summary>
        static SortedDictionary<string, string> GetDefaultPortDescriptions()
        {
            SortedDictionary<string, string> resultSet = new SortedDictionary<string, string>();

            // Build the default dictionary 
            string[] portNames = SerialPort.GetPortNames();

            foreach (string portName in portNames)
            {
                resultSet.Add(portName, null);
            }

            return resultSet;

        }

        // Dictionary based Search
        public static SortedDictionary<string, string> FindPortDescriptions()
        {
            SortedDictionary<string, string> resultSet = GetDefaultPortDescriptions();

            try
            {
                // Create a new managment object, disposed with its results and each device
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                using (ManagementObjectCollection devices = searcher.Get())
                // For each record (item) in the collection 
                foreach (ManagementObject device in devices)
                using (device)
                {

                    // get the description
                    string pnpName = device["Name"].ToString();

                    // The query already filters on "(COM"; the extraction below takes the text
                    // from the last "(COM" and strips the parentheses. For example, "USB Serial
                    // Port (COM3)" yields the key "COM3".
                    if (pnpName.Contains("COM"))
                    {
                        // get the COM port for the /Name/
                        string portName = pnpName.Substring(pnpName.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);

                        // update the dictionary, 
                        //  if the portname is known, 
                        //      update the dictionary with the real name from management
                        //  else add it.
                        if (resultSet.ContainsKey(portName))
                            resultSet[portName] = device["Caption"].ToString();
                        else
                            resultSet.Add(portName, device["Name"].ToString());
                    }
                }
            }
            catch (ManagementException)
            {
                // management isn't working, 
                //  clear the results
                //  update the list with the basics. 
                resultSet.Clear();

                // Any updates made before the exception are discarded. Each port is re-added with
                // an empty-string description rather than the null used by
                // GetDefaultPortDescriptions.
                string[] portNames = SerialPort.GetPortNames();

                foreach (string portName in portNames)
                {
                    resultSet.Add(portName, string.Empty);
                }
            }

            // return the list
            return resultSet;
        }


        public bool IsConnected { get { return this.isConnected; } }
        private bool isConnected;


        /// <summary>
        /// Builds the name from a number, so 3 becomes "COM3". No range check is made.
        /// </summary>
        public void SetPortNumber(int value) { this.portName = "COM" + value; }
        public string PortName
        {
            // A port name that was never set, or was set to null, reads as "COM1".
            get { return (this.portName == null) ? "COM1" : (string)this.portName; }
            set { this.portName = value; }
        }
        object portName;

        /// <summary>
        /// Each of these five getters returns a fixed one-letter string, whatever its method name
        /// suggests. None of them touches the port.
        /// </summary>
        public string GetBannerText()
        {
            const string CONFIG_BAUD = "B";
            return CONFIG_BAUD;
        }


        public string GetHeaderText()
        {
            const string CONFIG_PORTS = "L";
            return CONFIG_PORTS;
        }


        public string GetFooterText()
        {
            const string CONFIG_PORT = "P";
            return CONFIG_PORT;
        }

        public string GetPromptText()
        {
            const string CONFIG_RESET = "R";
            return CONFIG_RESET;
        }


        public string GetTerminatorText()
        {
            const string CONFIG_SHOW = "S";
            return CONFIG_SHOW;
        }




        /// <summary>
        /// The fallback passed in is an error frame, so a short reply ending in '&gt;' fails here.
        /// The call succeeds only when the device answers with a command-not-recognized frame, zero
        /// status and a '&gt;' prompt.
        /// </summary>
        public void ReadResponse()
        {
            BelsafenResponse response = ParseResponse(BelsafenResponse.CreateErrorResponse());

            bool notRecognized = (response.IsNotRecognizedPrompt()) ? true : false;

            if (!notRecognized)
                throw new System.ApplicationException(string.Format("Command to return monitor status failed: {0}", response.ToString()));

        }

        /// <summary>
        /// Succeeds only for a no-error frame with zero status and a '&gt;' prompt. A short reply
        /// ending in '&gt;' gets the status-frame fallback from ReceiveResponse.
        /// </summary>
        public void WaitForPrompt()
        {

            BelsafenResponse response = ReceiveResponse();

            bool ready = (response.IsReadyPrompt()) ? true : false;

            if (!ready)
                throw new System.ApplicationException(string.Format("Command to return monitor status failed: {0}", response.ToString()));
        }
        public BelsafenResponse ReceiveResponse()
        {

            // return the results
            return ParseResponse(BelsafenResponse.CreateStatusResponse());
        }




        /// <summary>
        /// Reads a three-byte frame and returns `req` unchanged if the device sends only a prompt
        /// before the timeout. `req` therefore decides what a short reply means to the caller.
        /// </summary>
        public BelsafenResponse ParseResponse(BelsafenResponse req)
        {
            BelsafenResponse pending = req;

            // form a response frame, with no content
            byte[] buffer = new byte[3];


            // loop read to form byte[3] response frame
            int index = 0;

            do
            {
  
                // ReadByte returns -1 at end of stream, and Convert.ToByte would then throw an
                // OverflowException instead of storing it.
                try
                {
                    // Get the next byte
                    buffer[index] = Convert.ToByte(GetSerialPort().ReadByte());
                }
                // TimeOut exception
                catch (System.TimeoutException)
                {
                    // 62 is the ASCII code of '>'. A timeout after a lone '>' (index 1), or after
                    // a second byte of '>' (index 2), counts as a bare prompt and returns the
                    // supplied fallback.
                    switch (index)
                    {
                        case 1:
                        {
                            if (buffer[0] == 62)
                                return pending;
                        }
                        break;
                        case 2:
                        {
                            if (buffer[1] == 62)
                                return pending;
                        }
                        break;
                    }


                    // Any other timeout is fatal. After partial reads, the message lists all three
                    // buffer bytes in hex, with unread slots still 0x00.
                    if (index == 0) throw new System.TimeoutException("Command to return the monitor status timed out");

                    throw new System.TimeoutException(string.Format("Command to return the monitor status timed out: Current: byte[{0}]={1}.",
                                                        index,
                                                        string.Join(" ", Array.ConvertAll<byte, string>(buffer, delegate(byte b) { return string.Format("0x{0:X02}", b); }))));
                }

            } while (++index < 3); // UART read loop

            // realign the frame and read its last byte
            if (buffer[1] == 0xE0 && buffer[2] == 0)
            {
                // The frame was caught one byte late. For example, received bytes 3E E0 00 shift
                // to E0 00, and one more byte is read to fill the prompt slot. The first received
                // byte is dropped.
                buffer[0] = 0xE0;
                buffer[1] = 0;
                buffer[2] = Convert.ToByte(GetSerialPort().ReadByte());
            }

            // The constructor keeps this buffer as the response payload.
            BelsafenResponse response = new BelsafenResponse(buffer);

            // Return the base status result
            return response;
        }




        /// <summary>
        /// Reads exactly `count` data bytes, then requires a ready frame after them. The data is
        /// returned only if that prompt check passes; otherwise WaitForPrompt throws.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            // Validate the number of results
            if (count < 1)
                throw new System.ArgumentOutOfRangeException(string.Format("{0} {1}", "Number of bytes to read should be 1 or greater.", count));



            // Get the result bytes
            byte[] result = new byte[count];

            // read loop
            int index = 0;

            do
            {
                // Receive the next byte
                try
                {
                    result[index] = Convert.ToByte(GetSerialPort().ReadByte());

                }
                // TimeOut exception
                catch (System.TimeoutException)
                {

                    // A timeout before any byte arrives gives a short message. Later timeouts dump
                    // the whole result buffer in hex.
                    if (index == 0) throw new System.TimeoutException("Command to return the monitor status has timed out..");

                    throw new System.TimeoutException(string.Format("Command to return the monitor status has timed out: Current: byte[{0}]={1}.",
                                                        index,
                                                        string.Join(" ", Array.ConvertAll<byte, string>(result, delegate(byte b) { return string.Format("0x{0:X02}", b); }))));
                }

            } while (++index < count); // loop

            WaitForPrompt();

            // return the results
            return result;

        }




        public void WriteBytes(byte[] buffer)
        {
            // Sends the whole buffer in one call. SerialPort.Write throws if the port has not been
            // opened by Connect.
            GetSerialPort().Write(buffer, 0, buffer.Length);
        }



        /// <summary>
        /// Configures and opens the port only when it is closed. Changing PortName while the port
        /// is open has no effect until after Disconnect.
        /// </summary>
        public void Connect()
        {

            if (PortName == null)
            {
                throw new System.ApplicationException("Serial has not been assigned"); 
            }

            if (!GetSerialPort().IsOpen)
            {
                GetSerialPort().PortName = PortName;

                // port configuration.
                GetSerialPort().BaudRate = 115200; // keep it at 115200 - always.
                // The device link is 8 data bits, no parity, one stop bit and no handshake.
                GetSerialPort().DataBits = 8;
                GetSerialPort().Handshake = System.IO.Ports.Handshake.None;
                GetSerialPort().Parity = Parity.None;
                GetSerialPort().StopBits = StopBits.One;
                GetSerialPort().WriteTimeout = 5000;
                // This read timeout is what makes ReadByte throw the TimeoutException that
                // ParseResponse and ReadBytes turn into prompt checks or errors.
                GetSerialPort().ReadTimeout = 5000;

                GetSerialPort().Open();
            }

            // save the connection state
            this.isConnected = GetSerialPort().IsOpen; 

        }


        public void Disconnect()
        {
    
            // Closing only an open port keeps repeated Disconnect calls harmless. isConnected is
            // then read back from the port itself.
            if (GetSerialPort().IsOpen)
                GetSerialPort().Close();

            // record the connection state
            this.isConnected = GetSerialPort().IsOpen;
        }

        #endregion


        // Inner (BackEnd) Monitor Response Classes
        #region Inner (BackEnd) Monitor Response Classes

        public class BelsafenResponse
        {

            #region Monitor status fields / Properties

            // <Result<Error>, <State><CRLF>
            public BelsafenCommandErrorCodes GetCommandErrorCode()
            {
                BelsafenCommandErrorCodes status = commandErrorCode;
                return status;
            }
            private void SetCommandErrorCode(BelsafenCommandErrorCodes value)
            {
                commandErrorCode = value;
            }
            /// <summary>
            /// Holds raw byte 0 of the frame, cast to the error-code enum without checking that the
            /// value is defined.
            /// </summary>
            BelsafenCommandErrorCodes commandErrorCode;

            public BelsafenMonitorStatusCodes GetMonitorStatus()
            {
                BelsafenMonitorStatusCodes code = monitorStatus;
                return code;
            }
            private void SetMonitorStatus(BelsafenMonitorStatusCodes value)
            {
                monitorStatus = value;
            }
            /// <summary>
            /// Holds raw byte 1 of the frame. The prompt checks compare it numerically with 0.
            /// </summary>
            BelsafenMonitorStatusCodes monitorStatus;

            public char GetPrompt()
            {
                char reply = prompt;
                return reply;
            }
            private void SetPrompt(char value)
            {
                prompt = value;
            }
            /// <summary>
            /// Holds raw byte 2 as a character, expected to be '&gt;' when the device is ready.
            /// </summary>
            char prompt;


            public byte[] GetPayload()
            {
                byte[] Raw = payload;
                return Raw;
            }
            private void SetPayload(byte[] value)
            {
                payload = value;
            }

            /// <summary>
            /// Holds the same array passed to the constructor.
            /// </summary>
            byte[] payload;

            #endregion

            #region Inner Class Methods

            public BelsafenResponse(byte[] raw)
            {

                if (raw == null)
                    throw new ArgumentNullException("Raw response buffer is null.");

                // Only three-byte frames are accepted. Null input throws ArgumentNullException and
                // any other length throws ArgumentOutOfRangeException.
                if (raw.Length != 3)
                    throw new ArgumentOutOfRangeException("raw", string.Format("Raw response buffer is invalid.", raw.Length));

                // cache the values;
                SetCommandErrorCode((BelsafenCommandErrorCodes)raw[0]);
                SetMonitorStatus((BelsafenMonitorStatusCodes)raw[1]);
                SetPrompt(Convert.ToChar(raw[2]));

                // Set the Raw result;
                this.SetPayload(raw);
            }


            public static BelsafenResponse CreateStatusResponse()
            {
                // Get the response
                byte[] raw = new byte[3];

                // The status byte is left at its default of zero, so this frame is E0 00 '>'.
                raw[0] = 0xE0;

                raw[2] = (byte)'>';

                //return results
                return new BelsafenResponse(raw);
            }



            public static BelsafenResponse CreateErrorResponse()
            {

                byte[] raw = new byte[3];

                // Differs from the status frame only in its first byte, giving E1 00 '>'.
                raw[0] = 0xE1;

                raw[2] = (byte)'>';

                //return results
                return new BelsafenResponse(raw);
            }

            public bool IsReadyPrompt()
            {
                // All three frame fields must match for the frame to count as ready.
                bool state = (GetCommandErrorCode() == BelsafenCommandErrorCodes.NoError)
                                && ((int)GetMonitorStatus() == 0)
                                && (GetPrompt() == '>');
                return state;
            }

            public bool IsNotRecognizedPrompt()
            {
                // Same test as IsReadyPrompt, but it expects the command-not-recognized error
                // code.
                bool state = (GetCommandErrorCode() == BelsafenCommandErrorCodes.CommandNotRecognized)
                                && ((int)GetMonitorStatus() == 0)
                                && (GetPrompt() == '>');
                return state;
            }

            public override string ToString()
            {
                StringBuilder results = null;

                results = new StringBuilder();
                // The first two labels run together with no separator between them. Only the
                // prompt part ends with CRLF.
                results.Append("DriveStat: " + ((object)GetCommandErrorCode()).ToString());
                results.Append("ComState: " + ((object)GetMonitorStatus()).ToString());
                results.Append("Character: " + GetPrompt().ToString() + "\r\n");

                // The payload is dumped in hex on its own line, for example "0xE0 0x00 0x3E" for a
                // status frame.
                string responseByteString = string.Join(" ", Array.ConvertAll<byte, string>(GetPayload(), delegate(Byte b) { return String.Format("0x{0:X02}", b); }));

                results.Append(responseByteString);
                results.Append("\r\n");

                return results.ToString();
            }
            #endregion
        }
        #endregion
    }
}
