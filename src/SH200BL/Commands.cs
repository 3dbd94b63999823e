/*
 * Builds the bootloader commands for the SH-200 as short byte payloads. The first byte of each
 * payload is 0x02 and the second selects the command. Each payload goes to JALRAREN for framing
 * and sending, and success is judged from the reply string it returns. The firmware image embedded
 * as the resource main is streamed in 16-byte blocks, and each block must come back echoed
 * unchanged before the next one is sent.
 */
using System;

namespace SH200BL
{
    class Commands
    {
        /// <summary>
        /// Returns "BOOT" or "NORM" when the reply equals one of two fixed hex strings. Any other
        /// reply gives an empty string, including the empty string a read timeout produces.
        /// </summary>
        public static string send_check_operation_mode()
        {
            byte[] message = new byte[2];
            string result = "";
            string deviceAnswer = "";

            message[0] = 0x02;
            message[1] = 0x01;
            JALRAREN.jalraren_send_message(message);
            deviceAnswer = JALRAREN.jalraren_read_message();
            if(deviceAnswer == "0201424F4F54")
            {
                result = "BOOT";
            }
            if (deviceAnswer == "02014E4F524D")
            {
                result = "NORM";
            }
            return result;
        }

        /// <summary>
        /// No reply is read here, so the result is true as soon as the send call returns.
        /// </summary>
        public static bool send_set_service_mode_operation()
        {
            byte[] message = new byte[2];
            bool result = true;

            message[0] = 0x02;
            message[1] = 0x02;
            JALRAREN.jalraren_send_message(message);
            return result;
        }

        public static bool send_flash_prepare_command()
        {
            byte[] message = new byte[2];
            bool result = false;

            message[0] = 0x02;
            message[1] = 0x02;
            JALRAREN.jalraren_send_message(message);
            if (JALRAREN.jalraren_read_message() == "02024543")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Expects buffer to hold at least 16 bytes, and only the first 16 are sent. Success means
        /// the device echoed the whole 18-byte message back as uppercase hex without dashes, the
        /// form BitConverter gives here (36 characters).
        /// </summary>
        public static bool send_flash_write_command(byte[] buffer)
        {
            byte[] message = new byte[18];
            bool result = false;
            int i = 0;
            string sentString = "";
            string deviceAnswer = "";

            message[0] = 0x02;
            message[1] = 0x03;
            for (i = 0; i < 16; i++)
            {
                message[i + 2] = buffer[i];
            }
            sentString = BitConverter.ToString(message, 0);
            sentString = sentString.Replace("-", "");
            JALRAREN.jalraren_send_message(message);
            deviceAnswer = JALRAREN.jalraren_read_message();
            if (deviceAnswer == sentString)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Fills each block with 0xFF first, so a short final block is padded. For a 40-byte image,
        /// the loop sends bytes 0–15 and 16–31, and the call after the loop sends bytes 32–39 plus
        /// eight 0xFF. A 32-byte image sends its two blocks and then one block of sixteen 0xFF. A
        /// block that is not echoed back stops the update with false.
        /// </summary>
        public static bool send_flash_update()
        {
            byte[] buffer = new byte[16];
            byte bufferIndex = 0;
            byte i = 0;
            int j = 0;
            bool result = false;

            result = send_flash_prepare_command();
            if (result != true) return false;

            for (i = 0; i < 16; i++)
            {
                buffer[i] = 0xFF;
            }

            for (j = 0; j < Properties.Resources.main.Length; j++)
            {
                buffer[bufferIndex] = Properties.Resources.main[j];
                bufferIndex++;
                // When the block is full, it is sent, then refilled with 0xFF and the index reset
                // before the next image byte is stored.
                if (bufferIndex > 15)
                {
                    result = send_flash_write_command(buffer);
                    if (result == false)
                    {
                        return false;
                    }
                    for (i = 0; i < 16; i++)
                    {
                        buffer[i] = 0xFF;
                    }
                    bufferIndex = 0;
                }
            }
            result = send_flash_write_command(buffer);
            if (result != true) return false;
            return true;
        }

        /// <summary>
        /// Sends command byte 0x04 without reading a reply, so the result is always true.
        /// </summary>
        public static bool send_set_jump_to_main()
        {
            byte[] message = new byte[2];
            bool result = true;

            message[0] = 0x02;
            message[1] = 0x04;
            JALRAREN.jalraren_send_message(message);
            return result;
        }
    }
}
