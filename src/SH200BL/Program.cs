/*
 * Runs a console session that loads new firmware into an SH-200. It reads the COM port number and
 * an eight-hex-digit serial, opens the port and asks the device for its mode. A device in normal
 * mode is told to switch to service mode and is checked again after a one-second pause. Any
 * unexpected answer ends the run with an error shown for three seconds. In service mode the
 * embedded image is flashed and the device is told to jump to its main program. The address must
 * be set before the first command, because every frame carries it.
 */
using System;
using System.Threading;

namespace SH200BL
{
    class Program
    {
        static void Main(string[] args)
        {
            string portNumber = "";
            string deviceAddress = "";
            string operationMode = "";

            send_welcome_message();

            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("Enter COM port number: ");
            portNumber = Console.ReadLine();
            
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("Enter device serial number: ");
            deviceAddress = Console.ReadLine();
            // Reads the first eight characters as four hex bytes, so "0A1B2C3D" gives 0A 1B 2C 3D.
            // A shorter entry or a non-hex digit throws and ends the run, and characters after the
            // eighth are ignored.
            try
            {
                JALRAREN.deviceAddress[0] = Convert.ToByte(deviceAddress.Substring(0, 2), 16);
                JALRAREN.deviceAddress[1] = Convert.ToByte(deviceAddress.Substring(2, 2), 16);
                JALRAREN.deviceAddress[2] = Convert.ToByte(deviceAddress.Substring(4, 2), 16);
                JALRAREN.deviceAddress[3] = Convert.ToByte(deviceAddress.Substring(6, 2), 16);
            }
            catch (Exception)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Incorrect serial number !!!");
                Thread.Sleep(3000);
                return;
            }
            
            // The number is entered without a prefix, so "3" selects COM3.
            USART.usart_set_port_number(portNumber);
            USART.usart_port_open();

            Console.ForegroundColor = ConsoleColor.DarkCyan;
            Console.WriteLine("===============================================================================");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("Check SH-200 operation mode ...\t\t");
            Console.ForegroundColor = ConsoleColor.DarkCyan;
            Console.Write(": ");
            // An empty result, from a timeout or an unrecognised reply, falls through to the
            // default error branch.
            operationMode = Commands.send_check_operation_mode();
            switch (operationMode)
            {
                // The device is already in service mode, so flashing follows directly.
                case "BOOT":
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("SERVICE MODE");
                    break;
                case "NORM":
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("NORMAL MODE");
                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    Console.Write("Set service mode operation ...\t\t");
                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    Console.Write(": ");
                    if(Commands.send_set_service_mode_operation() == true)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("ERROR!!!");
                        Thread.Sleep(3000);
                        return;
                    }

                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    Console.Write("Check, if service mode ready ...\t");
                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                    Console.Write(": ");
                    // Gives the device time to change mode, then discards leftover input bytes so
                    // the following check reads a fresh answer.
                    Thread.Sleep(1000);
                    USART.usart_flush_buffers();
                    if (Commands.send_check_operation_mode() == "BOOT")
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("OK");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("ERROR!!!");
                        Thread.Sleep(3000);
                        return;
                    }
                    break;
                default:
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("ERROR!!!");
                    Thread.Sleep(3000);
                    return;
            }

            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write("Update firmware ...\t\t\t");
            Console.ForegroundColor = ConsoleColor.DarkCyan;
            Console.Write(": ");
            Commands.send_flash_prepare_command();
            // Prints OK only when every block was echoed back. Otherwise the run stops without
            // sending the jump command.
            if (Commands.send_flash_update() == true)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("OK");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR!!!");
                Thread.Sleep(3000);
                return;
            }
            Console.WriteLine();

            // Sent only after a successful update, and no reply is awaited before the exit
            // message.
            Commands.send_set_jump_to_main();
            send_exit_message();
            Thread.Sleep(3000);
        }

        static void send_welcome_message()
        {
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("*******************************************************************************");
            Console.WriteLine("*                                                                             *");
            Console.WriteLine("*                   RALDEZO Firmware Loader for SH-200                        *");
            Console.WriteLine("*                                                                             *");
            Console.WriteLine("*******************************************************************************");
            Console.WriteLine();
        }

        static void send_exit_message()
        {
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.WriteLine("");
            Console.WriteLine("Firmware uploaded succesfully. Device will be restarted ...");
        }
    }
}
