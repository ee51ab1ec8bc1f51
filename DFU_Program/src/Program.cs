/*
 * Flashes a firmware image (.PRTU) and/or a font image (.bin) to a USB device through the DFU
 * class, and reports progress on the console. With arguments, it flashes each named file and
 * reboots only when an argument ends in -r. Without arguments, it takes the first match of each
 * pattern in the working directory, lists the matches and waits for F1, F2, F3 or Esc. Before
 * flashing, if DFU reports no connection, it writes a command to a printer found by
 * UsbDevice_Printer and then checks the connection once more. Update_Pro_Flag marks the
 * interactive mode and decides how CmdScreenOp formats every message.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DFU_Program
{
    /// <summary>
    /// Entry point. Picks the files from the arguments, or from the working directory together with
    /// an F1/F2/F3 menu, then upgrades.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Every progress call shares this value because Main binds the delegate to a single
        /// Program instance; since it starts at 0, the first move back is one column.
        /// </summary>
        int Progresslen = 0;//上次显示的进度数字长度
        //用于显示升级进度 、升级信息
        public void CmdScreenOp(bool Outin, int a,int b,int form, string s1, string s2)
        {
            // Outin selects the format: true gives screen text, while false gives one line per
            // message as b#s2, so b=100 and s2 "固件升级完成" print 100#固件升级完成.
            if (Outin)
            {
                if (form == 0)
                {
                    // With form 0, a negative a prints s1 alone, which is why Main passes -1 for
                    // plain menu and status lines.
                    if (a >= 0) Console.WriteLine(a + " "+s1 );
                    else Console.WriteLine(s1);
                }
                else if (form == 1)
                {
                    if (a >= 0)
                    {
                        // Example with an empty s1: "45%" written from column 20 leaves the cursor
                        // at 23, and Progresslen is 2, so x = 23 - 2 - 1 = 20 and "46%" overwrites
                        // "45%".
                        int x = Console.CursorLeft;
                        int y = Console.CursorTop;
                        // Moves the cursor back over the previous percentage so the next one
                        // overwrites it.
                        int cursor = x - Progresslen - 1;
                        // Clamping to column 0 keeps SetCursorPosition from getting a negative
                        // column, as happens on a first call made at column 0.
                        if (cursor < 0) x = 0;
                        else x = cursor;
                        Console.SetCursorPosition(x, y);
                        Console.Write(s1 + a + "%");
                        // Only the digit count is stored; the extra 1 subtracted above covers the
                        // % sign.
                        Progresslen = a.ToString().Length;
                    }
                    else
                    {
                        Console.Write(s1);
                    }
                }
            }
            else
            {
                Console.WriteLine(b+"#"+s2);
            }
        }

        static void Main(string[] args)
        {
            //参数解析
            string appfile = null;
            string fontfile = null;
            bool rebootflag = false;
            bool Update_Pro_Flag=false;
            int flashsel = 0;

            DFU.ProgressChangeDele ProgressChange;
            ProgressChange = new Program().CmdScreenOp;

            string filepath = Directory.GetCurrentDirectory();
            string appfile1 = "";
            string fontfile1 = "";
            // Only the first match of each pattern is used when no arguments are given.
            string[] filefir = Directory.GetFiles(filepath, "*.PRTU") ;
            string[] filefis;

            foreach (var fir in filefir)
            {
                appfile1 = Path.GetFileName(fir);
                break;
            }
            filefis = Directory.GetFiles(filepath, "*.bin");
            foreach (var fir in filefis)
            {
                fontfile1 = Path.GetFileName(fir);
                break;
            }



            // When arguments exist, the directory scan above is ignored. A later matching argument
            // replaces an earlier one, so "a.PRTU b.PRTU" flashes only b.PRTU.
            if (args.Length != 0)
            {
                foreach (var arg in args)
                {
                    // EndsWith is case-sensitive here, so ".prtu" or ".BIN" arguments are ignored.
                    if (arg.EndsWith(".PRTU"))
                    {
                        appfile = arg;
                    }
                    else if (arg.EndsWith(".bin"))
                    {
                        fontfile = arg;
                    }
                    else if (arg.EndsWith("-r"))
                    {
                        rebootflag = true;
                    }
                }
            }
            else if (filefir.Length != 0 || filefis.Length != 0)//没有参数
            {
                // Interactive mode always reboots afterwards and waits for Enter at the end; a
                // file type with no match stays null and is neither listed nor flashed.
                Update_Pro_Flag = true;
                rebootflag = true;

                if (filefis.Length != 0)
                {
                    fontfile = fontfile1;
                }
                if (filefir.Length != 0)
                {
                    appfile = appfile1;
                }

                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "找到并选中以下目标升级文件:", "");
                if (appfile != null)
                {
                    if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, appfile, "");
                }
                if (fontfile != null)
                {
                    if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, fontfile, "");
                }
                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "提示：请确认升级程序是否正确，并参考如下操作", "");
                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "      按数字键F1：只升级固件", "");
                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "      按数字键F2：只升级字库", "");
                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "      按数字键F3：升级固件和字库", "");
                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, -1, 0, "      按字母键ESC：退出升级", "");
                ConsoleKeyInfo aa = default(ConsoleKeyInfo);
                // Keys other than F1, F2, F3 and Esc repeat the loop, and each one draws another
                // separator line.
                do
                {
                    int x = System.Console.CursorLeft;
                    int y = System.Console.CursorTop;

                    aa = Console.ReadKey();
                    // Moves back so the separator overwrites the echoed key.
                    Console.SetCursorPosition(x, y);
                    Console.WriteLine("---------------------------------------------------");
                    if (aa.Key == ConsoleKey.F1)
                    {
                        flashsel = 1;
                        break;
                    }
                    if (aa.Key == ConsoleKey.F2)
                    {
                        flashsel = 2;
                        break;
                    }
                    if (aa.Key == ConsoleKey.F3)
                    {
                        flashsel = 3;
                        break;
                    }
                } while (aa.Key != ConsoleKey.Escape);

                // Esc returns before any USB or DFU access.
                if (aa.Key == ConsoleKey.Escape)
                {
                    return;
                }
            }


            // The connection is tested again after this block, so a device that appears within the
            // 2 s wait is flashed in the same run.
            if (DFU.IsConnected() == false)
            {
                List<UsbDevice_Printer> USBDEVlist = new List<UsbDevice_Printer>();
                bool PrintNameFound = false;

                // Looks for the printer in normal mode and sends it a command that switches it to
                // boot mode, then waits 2 s for it to re-enumerate.
                USBDEVlist.Add(UsbDevice_Printer.GetPrinter("vid_09c5", "pid_0386"));
                foreach (UsbDevice_Printer a in USBDEVlist)//设备不在时向设备发送指令
                {
                    // A null from GetPrinter is skipped, which leaves PrintNameFound false and
                    // prints the connect prompt.
                    if (a != null)
                    {
                        a.Open();
                        byte[] tdata = { 0x10, 0xff, 0x12, 0xAA, 0xAA };
                        a.Write(tdata, 1000);
                        a.Close();
                        System.Threading.Thread.Sleep(2000);
                        PrintNameFound = true;
                        Console.WriteLine("等待打印机连接");
                        break;

                    }
                }

                if (!PrintNameFound)
                {
                    Console.WriteLine("请连接打印机" );
                }
            }

            if (DFU.IsConnected())
            {
                // Both are null when no argument ended in .PRTU or .bin, or when the directory
                // held neither file type.
                if (fontfile != null || appfile != null)
                {
                    
                    // Firmware is flashed before the font; choosing F1 with no .PRTU file flashes
                    // nothing but still reboots.
                    if (appfile != null)
                    {
                        // flashsel is used only in interactive mode; with arguments, every given
                        // file is flashed.
                        if (flashsel == 1 || flashsel == 3 || !Update_Pro_Flag)
                        {
                            // Always passes true, so firmware always goes to 0x08008000 and the
                            // 0x0802D800 branch in Upgrade is never used from here.
                            if (DFU.Upgrade(Update_Pro_Flag, appfile, ProgressChange, DFU.FlashSel.FlashSel_app, true) == 0)
                            {
                                // a = -1 makes interactive mode print only s1, while argument mode
                                // prints b and s2 as "100#...".
                                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, 100, 0, ">固件升级完成", "固件升级完成");
                            }
                        }
                    }
                    if (fontfile != null)
                    {
                        // This runs whatever the firmware result was, because a return of 0 is
                        // checked only to decide on the message.
                        if (flashsel == 2 || flashsel == 3 || !Update_Pro_Flag)
                        {
                            if (DFU.Upgrade(Update_Pro_Flag, fontfile, ProgressChange, DFU.FlashSel.FlashSel_font, true) == 0)
                            {
                                if (ProgressChange != null) ProgressChange.Invoke(Update_Pro_Flag, -1, 100, 0, ">字库升级完成", "字库升级完成");
                            }
                        }
                    }
                    // Reboots even if an upgrade failed.
                    if (rebootflag) DFU.Reboot();
                    if (Update_Pro_Flag)
                    {
                        // The console is held until Enter only in interactive mode; argument mode
                        // ends without waiting.
                        Console.ReadLine();
                        return;
                    }
                               
                }
                else
                {
                    Console.WriteLine("请选择正确的升级文件");
                    return;
                }
            }
            else
            {
                // This is reached when DFU is still not connected after the attempt above, so
                // nothing is flashed even after a menu choice.
                Console.WriteLine("请确认设备是否进入DFU模式");

            }
        }
    }
}
