/*
 * Holds one shared SerialPort and wraps its setup, writes and reads for the framing layer. Ports
 * are chosen by number and opened at 38400 baud, 8 data bits, no parity and one stop bit, with
 * five-second timeouts. A read completes at the 0x03 byte that ends each frame. The send and read
 * helpers turn exceptions into false or an empty string instead of throwing.
 */
using System;
using System.IO.Ports;

namespace SH200BL
{
    class USART
    {
        public static SerialPort port = new SerialPort();

        public static void usart_set_port_number(string portNumber)
        {
            // The name has to be set before usart_port_open, because SerialPort does not allow
            // PortName to change while the port is open.
            port.PortName = "COM" + portNumber;
        }

        public static bool usart_port_open()
        {
            bool result = true;
            
            try
            {
                // Makes ReadLine stop at the 0x03 end byte, which is left out of the returned
                // text.
                port.NewLine = Convert.ToString((char)(0x03));
                port.BaudRate = 38400;
                port.DataBits = 8;
                port.Parity = Parity.None;
                port.StopBits = StopBits.One;
                port.ReadTimeout = 5000;
                port.WriteTimeout = 5000;
                port.Open();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public static void usart_port_close()
        {
            port.Close();
        }

        public static bool usart_byte_received()
        {
            if (port.BytesToRead != 0)
            {
                return true;
            }
            return false;
        }

        public static int usart_read_byte()
        {
            return port.ReadByte();
        }

        public static bool usart_send_string(string sendString)
        {
            bool result = true;
            try
            {
                port.Write(sendString);
            }
            catch(Exception)
            {
                result = false;
            }
            return result;
        }

        public static string usart_read_string()
        {
            string result = "";
            try
            {
                // Blocks for up to ReadTimeout (5 s). On a timeout or any other exception the
                // caller gets an empty string.
                result = port.ReadLine();
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Written as a raw byte rather than hex text, so it cannot be mistaken for one of the hex
        /// digits in the frame body.
        /// </summary>
        public static bool usart_send_start_byte()
        {
            byte[] start = new byte[1];
            bool result = true;

            start[0] = 0x02;
            try
            {
                port.Write(start, 0, 1);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public static bool usart_send_stop_byte()
        {
            byte[] stop = new byte[1];
            bool result = true;

            stop[0] = 0x03;
            try
            {
                port.Write(stop, 0, 1);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Discards only the input buffer, and any pending output is left untouched.
        /// </summary>
        public static void usart_flush_buffers()
        {
            port.DiscardInBuffer();
        }
    }
}
