/*
 * Exercises the DFU upgrade program against UsbDevice_Printer in two ways. Some tests run it as a
 * child mono process, with the printer's starting mode set through the DFU_PRINTER variable.
 * Others call the assembly entry point in-process, because they must set static printer state such
 * as FlashFault. The remaining tests call Protocol, Updata, DeviceInf and ErrCode directly to pin
 * down frame layout, packet splitting, image parsing and error text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DFU_Program;
using Xunit;

namespace Tests
{
    public class DFUProgramTests
    {
        //在临时目录里放入升级文件，用 mono 启动 DFUProgram.exe，返回其输出
        static string Run(string printer, params string[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "app.PRTU"), Enumerable.Range(0, 600).Select(i => (byte)i).ToArray());
            File.WriteAllBytes(Path.Combine(dir, "font.bin"), new byte[300]);
            var psi = new ProcessStartInfo("mono", "\"" + typeof(DFU).Assembly.Location + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // UsbDevice_Printer reads DFU_PRINTER in its static Mode initialiser, so this picks
            // normal, boot or none for the child process only.
            psi.EnvironmentVariables["DFU_PRINTER"] = printer;
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void FirmwareUpgradeSwitchesPrinterToBootModeAndVerifies()
        {
            // UsbDevice_Printer answers upgrade commands only in boot mode, so a run that starts
            // in normal mode must have switched the printer itself before it can write and verify.
            string output = Run("normal", "app.PRTU");
            Assert.Contains("等待打印机连接", output);
            Assert.Contains("100#正在写固件数据", output);
            Assert.Contains("校验成功", output);
            Assert.Contains("固件升级完成", output);
        }

        [Fact]
        public void FirmwareAndFontInOneRun()
        {
            // A .PRTU and a .bin file in one run; neither upgrade may report a checksum failure.
            string output = Run("boot", "app.PRTU", "font.bin");
            Assert.DoesNotContain("校验失败", output);
            Assert.Contains("固件升级完成", output);
            Assert.Contains("字库升级完成", output);
        }

        [Fact]
        public void ChecksumMismatchFailsTheUpgrade()
        {
            // GetTempFileName creates a file, so appending .bin gives a different, new path for
            // the 10-byte image.
            string file = Path.GetTempFileName() + ".bin";
            File.WriteAllBytes(file, new byte[10]);
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(output);
            // FlashFault is a static of this process, so the upgrade runs in-process. With it set,
            // every written byte is XORed with 1, so ten zero bytes sum to 10 on the device
            // against 0 in the file.
            UsbDevice_Printer.FlashFault = true;
            try
            {
                typeof(DFU).Assembly.EntryPoint.Invoke(null, new object[] { new[] { file, "-r" } });
            }
            finally
            {
                // Reset in finally so later in-process tests write correct data even if the entry
                // point throws.
                UsbDevice_Printer.FlashFault = false;
                Console.SetOut(stdout);
            }
            Assert.Contains("校验失败", output.ToString());
            Assert.DoesNotContain("字库升级完成", output.ToString());
        }

        [Fact]
        public void NoPrinterAttached()
        {
            // In mode none GetPrinterList returns an empty list, so neither a normal nor a boot
            // printer can be found.
            string output = Run("none", "app.PRTU");
            Assert.Contains("请连接打印机", output);
            Assert.Contains("请确认设备是否进入DFU模式", output);
        }

        [Fact]
        public void ArgumentsWithoutUpgradeFile()
        {
            // On a case-sensitive file system app.prtu names no file, since Run creates app.PRTU,
            // and readme.txt is neither kind of upgrade file.
            Assert.Contains("请选择正确的升级文件", Run("boot", "app.prtu", "readme.txt"));
        }

        [Fact]
        public void RebootFlagReturnsPrinterToNormalMode()
        {
            string file = Path.GetTempFileName() + ".bin";
            File.WriteAllBytes(file, new byte[10]);
            // After -r, UsbDevice_Printer's 0x07 handler has put it back in normal mode.
            // GetPrinter matches the lowercase IDs because it compares ignoring case.
            typeof(DFU).Assembly.EntryPoint.Invoke(null, new object[] { new[] { file, "-r" } });
            Assert.False(DFU.IsConnected());
            Assert.NotNull(UsbDevice_Printer.GetPrinter("vid_09c5", "pid_0386"));
        }

        [Fact]
        public void PackageIsReadBackAndBadFramesAreRejected()
        {
            byte Type;
            byte[] Para;
            byte[] frame = Protocol.Package(0x04, new byte[] { 1, 2, 3 });
            // The frame ends in 0x42, the sum of the fifteen bytes before it (27+16+9+4+1+3+1+2+3
            // = 66); badsum bumps this byte.
            Assert.Equal(new byte[] { 0x1b, 0x10, 0, 9, 0, 0, 0x04, 0, 0, 1, 0, 3, 1, 2, 3, 0x42 }, frame);
            Assert.Equal(1, Protocol.AnalyzePacket(frame, out Type, out Para));
            Assert.Equal(0x04, Type);
            Assert.Equal(new byte[] { 1, 2, 3 }, Para);
            // With no parameter the frame is 13 bytes, three fewer than the 16-byte frame carrying
            // three.
            Assert.Equal(13, Protocol.Package(0x02).Length);
            // A third argument of 3 with a 2-byte array yields an empty array, not a frame.
            Assert.Empty(Protocol.Package(0x02, new byte[2], 3));

            byte[] badsum = (byte[])frame.Clone();
            badsum[15]++;
            byte[] badhead = (byte[])frame.Clone();
            badhead[0] = 0x1c;
            byte[] parasize = Protocol.Package(0x02, new byte[1]);
            parasize[10] = 0x02;//声明参数长度 512 > 300
            // Adding the same 2 to the last byte of this 14-byte frame keeps the trailing sum
            // consistent, so only the oversized declared length can cause the rejection.
            parasize[13] += 0x02;
            // A 12-byte cut and a 308-byte parameter are rejected too. Assert.Empty also requires
            // Para to be an empty array rather than null.
            foreach (byte[] bad in new[] { badsum, badhead, parasize, frame.Take(12).ToArray(), Protocol.Package(0x04, new byte[308]) })
            {
                Assert.Equal(0, Protocol.AnalyzePacket(bad, out Type, out Para));
                Assert.Empty(Para);
            }
        }

        [Fact]
        public void ReadFileSplitsPacketsAndSums()
        {
            Updata ud = new Updata();
            // 600 bytes split into 256, 256 and 88. Check is the plain byte sum, 600 × 255 =
            // 153000, and EndAddr is the start address plus the length.
            ud.ReadFile(0x08008000, Enumerable.Repeat((byte)0xff, 600).ToArray());
            Assert.Equal(new[] { 256, 256, 88 }, Enumerable.Range(0, (int)ud.PacketNum).Select(i => ud.GetPacket((uint)i).Length));
            Assert.Equal(600u * 0xff, ud.Check);
            Assert.Equal(0x08008000u + 600, ud.EndAddr);

            // Reusing the object checks that ReadFile replaces earlier state. An exact multiple of
            // 256 gives no empty trailing packet.
            ud.ReadFile(0, new byte[512]);
            Assert.Equal(2u, ud.PacketNum);
            Assert.Equal(256, ud.GetPacket(1).Length);
        }

        [Fact]
        public void ReadFileReadsNameAndVersionThroughRevbyte()
        {
            //偏移28指向跳转表(0x0E，文件中以0D存放)，表中+4、+8为名称和版本地址
            byte[] image = new byte[600];
            new byte[] { 0x0d, 0x80, 0x00, 0x08 }.CopyTo(image, 28);
            // Pointers are stored little-endian as absolute addresses: 0x08008100 minus the
            // 0x08008000 base is offset 0x100, where the name sits, and 0x08008110 gives 0x110 for
            // the version.
            new byte[] { 0x00, 0x81, 0x00, 0x08 }.CopyTo(image, 0x12);
            new byte[] { 0x10, 0x81, 0x00, 0x08 }.CopyTo(image, 0x16);
            // The name is not returned as stored, since yPP must read back as EPP, while the
            // version comes back unchanged.
            Encoding.ASCII.GetBytes("yPP").CopyTo(image, 0x100);
            Encoding.ASCII.GetBytes("V1.0").CopyTo(image, 0x110);
            Updata ud = new Updata();
            ud.ReadFile(0x08008000, image);
            Assert.Equal("EPP", ud.AppName);
            Assert.Equal("V1.0", ud.Ver);
        }

        [Fact]
        public void DeviceInfKeepsOnlyKnownTwoPartFields()
        {
            DeviceInf inf = new DeviceInf();
            // FV:1:2 has three parts and is dropped, leaving FirmwareVersion at 未知. co:x does not
            // replace Company, XX is not a known key, and CID fills BootCPUID.
            inf.GetDeviceInf(Encoding.ASCII.GetBytes("CO:ABC,PR:P1,FV:1:2,co:x,XX:y,CID:42"));
            Assert.Equal("ABC", inf.Company);
            Assert.Equal("P1", inf.ProductModel);
            Assert.Equal("42", inf.BootCPUID);
            Assert.Equal("未知", inf.FirmwareVersion);
            Assert.Equal("未知", inf.Brand);
        }

        [Fact]
        public void ErrCodeNamesKnownCodesAndFallsBack()
        {
            Assert.Equal("无错误", ErrCode.ErrCodeToStr(0x00));
            Assert.Equal("升级包顺序错误", ErrCode.ErrCodeToStr(0x07));
            Assert.Equal("写入内容校验失败", ErrCode.ErrCodeToStr(0x0a));
            // A code with no entry gets the fallback text rather than an exception.
            Assert.Equal("未定义错误代码", ErrCode.ErrCodeToStr(0x0b));
        }
    }
}
