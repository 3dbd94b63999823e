/*
 * Wraps command payloads into address-tagged, checksummed frames and exchanges them over the
 * serial link. A frame holds the four address bytes from the shared static field, one checksum
 * byte and the payload. The frame is rendered as hex text and written between the raw bytes 0x02
 * and 0x03. Replies are read back as text with a fixed-length header removed.
 */
using System;

namespace SH200BL
{
    class JALRAREN
    {
        /// <summary>
        /// Program fills this from the serial number before any message is sent, and every frame
        /// starts with these four bytes.
        /// </summary>
        public static byte[] deviceAddress = new byte[4];

        public static void jalraren_send_message(byte[] message)
        {
            byte[] result = new byte[message.Length + 5];
            uint i = 0;

            result[0] = deviceAddress[0];
            result[1] = deviceAddress[1];
            result[2] = deviceAddress[2];
            result[3] = deviceAddress[3];
            // Zeroed so that the checksum below is summed over the frame with its own slot
            // contributing nothing.
            result[4] = 0x00;
            for (i = 0; (i < message.Length); i++) result[5 + i] = message[i];
            result[4] = jalraren_calculate_crc(result);

            jalraren_send_string_message(result);
        }

        public static string jalraren_read_message()
        {
            string deviceAnswer = "";

            deviceAnswer = USART.usart_read_string();
            // Drops the first 11 characters. An outgoing frame has exactly 11 before its payload:
            // the start byte, eight hex address digits and two hex checksum digits. A reply of
            // exactly 11 characters becomes empty.
            if(deviceAnswer.Length >= 11) deviceAnswer = deviceAnswer.Substring(11, deviceAnswer.Length - 11);
            return deviceAnswer;
        }

        /// <summary>
        /// Attempts all three writes even if one fails, and returns false if any of them failed.
        /// </summary>
        public static bool jalraren_send_string_message(byte[] message)
        {
            string sendString;
            bool result = true;

            sendString = BitConverter.ToString(message, 0);
            sendString = sendString.Replace("-", "");
            

            if(USART.usart_send_start_byte() == false) result = false;
            if (USART.usart_send_string(sendString) == false) result = false;
            if (USART.usart_send_stop_byte() == false) result = false;
            return result;
        }

        public static byte jalraren_calculate_crc(byte[] message)
        {
            uint i = 0;
            uint crc = 0;

            for(i = 0; (i < message.Length); i++)
            {
                crc += message[i];
            }

            // Takes the two's complement of the byte sum, so all frame bytes plus the checksum add
            // up to 0 modulo 256. For example, a sum of 0x1A3 gives 0x5D, and 0x1A3 + 0x5D =
            // 0x200.
            crc = (0xFFFFFFFF - crc) + 1;
            crc &= 0xFF;

            return (byte)crc;
        }
    }
}
