/*
 * Prepares a file image for upload. ReadFile records the start address and derives the end
 * address, length, packet count and a 32-bit byte sum, then slices the data into 256-byte packets
 * that GetPacket returns by index. It first tries to read an application name and version from the
 * image by following addresses stored in it; these are decoded by GetAddrForbyte after revbyte
 * swaps their bytes. If any address falls outside the file, those fields keep their previous
 * values. ReadFile must run before GetPacket, EndAddr, Check or PacketNum are used.
 */
using System;
using System.Text;

namespace DFU_Program
{
    class Updata
    {
        UInt32 _StartAddr;
        /// <summary>
        /// The end is exclusive: StartAddr plus the file length.
        /// </summary>
        UInt32 _EndAddr;
        UInt32 _DataLen;
        /// <summary>
        /// The sum of every file byte, wrapping modulo 2^32; DFU compares it with the checksum in
        /// the device's verify reply.
        /// </summary>
        UInt32 _Check;
        byte _FlashSel;
        bool _Update_Produce_mode;
        UInt32 _PacketNum;

        public UInt32 StartAddr
        {
            get { return _StartAddr; }
            set { _StartAddr = value;}
        }
        public bool Update_Produce_mode
        {
            get { return _Update_Produce_mode; }
            set { _Update_Produce_mode = value; }
        }
        public UInt32 EndAddr
        {
            get { return _EndAddr; }
        }
        public UInt32 DataLen
        {
            get { return _DataLen; }
        }
        public UInt32 Check
        {
            get { return _Check; }
        }
        public UInt32 PacketNum
        {
            get { return _PacketNum; }
        }

        public byte FlashSel
        {
            get { return _FlashSel; }
            set { _FlashSel = value; }
        }

        string _FileName = "";
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }
        string _BeiZhu = "";
        public string BeiZhu
        {
            get { return _BeiZhu; }
            set { _BeiZhu = value; }
        }
        string _Ver = "";
        public string Ver
        {
            get { return _Ver; }
            set { _Ver = value; }
        }
        string _AppName = "";

        public string AppName
        {
            get { return _AppName; }
            set { _AppName = value; }
        }


        /// <summary>
        /// Swaps each of three fixed pairs of byte values in place and leaves all other bytes
        /// unchanged, so applying it twice restores the input.
        /// </summary>
        public int revbyte(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                byte a = data[i];
                if (a == 0x0d) a = 0x0e;
                else if (a == 0x0e) a = 0x0d;
                if (a == 0x12) a = 0x85;
                else if (a == 0x85) a = 0x12;
                if (a == 0x79) a = 0x45;
                else if (a == 0x45) a = 0x79;
                data[i] = a;
            }
            return 0;
        }
        public byte[] GetForFiledata(byte[] filedata, int index)
        {
            byte[] data = new byte[0];
            // Returns an empty array when fewer than 4 bytes remain; GetAddrForbyte turns that
            // into 0, which ReadFile rejects.
            if (filedata.Length < index + 4) return data;
            data = new byte[4];
            data[0] = filedata[index];
            data[1] = filedata[index + 1];
            data[2] = filedata[index + 2];
            data[3] = filedata[index + 3];
            revbyte(data);
            return data;
        }
        public string GetStringForFiledata(byte[] filedata, int index)
        {
            byte[] data = new byte[0];
            // The scan runs until a zero byte or the end of the data.
            if (filedata.Length < index) return "";
            int i = 0;
            int tindex = index;
            while (tindex < filedata.Length && filedata[tindex++] != 0)
            {
                i++;
            }
            data = new byte[i];
            tindex = 0;
            for (; tindex < i; tindex++)
            {
                data[tindex] = filedata[index + tindex];
            }
            revbyte(data);
            return System.Text.ASCIIEncoding.ASCII.GetString(data);

        }
        //转换为数据地址
        public int GetAddrForbyte(byte[] data)
        {
            if (data.Length < 4) return 0;
            // Reads the 4 bytes little-endian and subtracts 0x08008000 in total, the
            // production-mode base used in DFU, to get a file offset. Example: bytes 00 81 00 08
            // give 0x08008100 - 0x08008000 = 0x100.
            return (data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24) - 0x08000000 - 0x8000);
        }

        public int ReadFile(UInt32 Startaddr, byte[] filedata)
        {
            _StartAddr = Startaddr;

            // The word at offset 28 gives an offset whose entries at +4 and +8 point to the name
            // and version strings. Each is used only if it lands strictly inside the file.
            byte[] reData = GetForFiledata(filedata, 28);
            int jumpaddr = GetAddrForbyte(reData);
            if (jumpaddr > 0 && jumpaddr < filedata.Length)
            {
                reData = GetForFiledata(filedata, jumpaddr + 4);//app名
                int addr1 = GetAddrForbyte(reData);
                reData = GetForFiledata(filedata, jumpaddr + 8);
                int addr2 = GetAddrForbyte(reData);
                if (addr1 > 0 && addr1 < filedata.Length && addr2 > 0 && addr2 < filedata.Length)
                {
                    _AppName = GetStringForFiledata(filedata, addr1);
                    _Ver = GetStringForFiledata(filedata, addr2);
                }
            }
           
            _DataLen = (UInt32)filedata.Length;
            _EndAddr = _StartAddr + _DataLen;

            // The packet count rounds up. Example: 600 bytes gives 3 packets of 256, 256 and 88
            // bytes, while 512 bytes gives 2 full packets.
            if ((_DataLen % 256) != 0)
            {
                _PacketNum = _DataLen / 256 + 1;
            }
            else
            {
                _PacketNum = _DataLen / 256;
            }
            _Check = 0;
            for (int i = 0; i < _DataLen; i++)
            {
                _Check += filedata[i];
            }

            // An empty file gives PacketNum 0 and is reported as a failed read.
            if (_PacketNum == 0) return 1;
            _PacketData = new byte[_PacketNum][];
            for (int i = 0; i < _PacketNum - 1; i++)
            {
                _PacketData[i] = new byte[256];
                for (int j = 0; j < 256; j++)
                {
                    _PacketData[i][j] = filedata[(256 * i) + j];
                }
            }
            //最后一包处理
            if ((_DataLen % 256) == 0)
            {
                _PacketData[_PacketNum - 1] = new byte[256];
                for (int j = 0; j < 256; j++)
                {
                    _PacketData[_PacketNum - 1][j] = filedata[((256 * (_PacketNum - 1)) + j)];
                }
            }
            else
            {
                _PacketData[_PacketNum - 1] = new byte[(_DataLen % 256)];
                for (int j = 0; j < (_DataLen % 256); j++)
                {
                    _PacketData[_PacketNum - 1][j] = filedata[((256 * (_PacketNum - 1)) + j)];//不够的部分
                }
            }
            return 0;
        }
        byte[][] _PacketData;

        public byte[] GetPacket(UInt32 Index)
        {
            return _PacketData[Index];
        }
    }
}
