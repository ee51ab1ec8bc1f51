/*
 * Builds and checks the frames exchanged with the device. A frame is 0x1b 0x10, the inner packet's
 * big-endian length, two more bytes, the inner packet, and a one-byte sum of all earlier bytes.
 * The inner packet is the type, three fixed bytes, a big-endian parameter length and the
 * parameters. AnalyzePacket undoes this in two passes: PacketAnalyze checks and strips the frame,
 * then PacketPro strips the inner header.
 */
using System;

namespace DFU_Program
{
    class Protocol
    {
        //Type:类型 Para 参数  ParaLen 参数长度
        //组建数据包
       static  public byte[] Package(byte Type, byte[] Para, UInt32 ParaLen)
        {
            // If ParaLen is longer than Para, the result is an empty array and nothing is framed.
            if (ParaLen > Para.Length) return new byte[0];
            byte[] Data0 = new byte[ParaLen + 6];
            Data0[0] = Type;//类型指示
            Data0[1] = 0;
            Data0[2] = 0;
            Data0[3] = 0x01;
            Data0[4] = (byte)(ParaLen / 256);
            Data0[5] = (byte)(ParaLen % 256);
            for (int i = 0; i < ParaLen; i++)
            {
                Data0[6 + i] = Para[i];
            }
            // Example: a command with no parameters gives a 6-byte inner packet and a 13-byte
            // frame, the shortest that PacketAnalyze accepts. Bytes 4 and 5 stay 0.
            byte[] Data = new byte[Data0.Length + 7];
            Data[0] = 0x1b;
            Data[1] = 0x10;
            Data[2] = (byte)(Data0.Length / 256);
            Data[3] = (byte)(Data0.Length % 256);
            for (int i = 0; i < Data0.Length; i++)
            {
                Data[6 + i] = Data0[i];
            }
            // The checksum wraps modulo 256 because sum is a byte.
            byte sum = 0;
            for (int i = 0; i < Data.Length - 1; i++)
            {
                sum += Data[i];
            }
            Data[Data.Length - 1] = sum;
            return Data;
        }
        static public byte[] Package(byte Type, byte[] Para)
        {
            return Package(Type, Para, (uint)Para.Length);
        }

        static public byte[] Package(byte Type)
        {
            return Package(Type, new byte[0], 0);
        }
        //数据解包
        static public int AnalyzePacket(byte[] Data, out byte Type, out byte[] Para)
        {
            return AnalyzePacket(Data, (UInt32)Data.Length, out Type, out Para);
        }
        static public int AnalyzePacket(byte[] Data, UInt32 Datalen, out byte Type, out byte[] Para)
        {
            Type = 0;
            Para = new byte[0];
            byte[] Packet;
            if (PacketAnalyze(Data, Datalen, out Packet) == 1)
            {
                if (PacketPro(Packet, out Type, out Para) == 1)
                {
                    return 1;
                }
                return 0;
            }
            return 0;
        }
        static int PacketPro(byte[] packet, out byte Type, out byte[] Para)
        {
            Type = 0;
            Para = new byte[0];
            // A declared parameter length above 300 is rejected, but Para takes every byte after
            // the header, not the declared count.
            if (packet.Length < 6) return 0;
            if (packet[4] * 256 + packet[5] > 300) return 0;
            Type = packet[0];
            Para = new byte[packet.Length - 6];
            for (int i = 0; i < packet.Length - 6; i++)
            {
                Para[i] = packet[i + 6];
            }
            return 1;
        }

        //数据解包
        static int PacketAnalyze(byte[] ReadData, UInt32 Datalen, out byte[] Packet)
        {
            Packet = new byte[0];
            // The frame must be 13 to 320 bytes long. The checksum is compared with the last byte
            // of the Datalen range, and Packet drops the 6 leading bytes and the 1 trailing byte.
            if (Datalen < 13) return 0;
            if (Datalen > 320) return 0;
            if (Datalen > ReadData.Length) return 0;
            if (ReadData[0] != 0x1b || ReadData[1] != 0x10)
            {
                return 0;
            }
            byte sum = 0;
            for (int i = 0; i < Datalen - 1; i++)
            {
                sum += ReadData[i];
            }
            if (sum != ReadData[Datalen - 1])
            {
                return 0;
            }
            Packet = new byte[Datalen - 7];
            for (int i = 0; i < Datalen - 7; i++)
            {
                Packet[i] = ReadData[i + 6];
            }
            return 1;
        }
        /// <summary>
        /// Writes va big-endian at index through index+3. Example: 0x08008000 gives 08 00 80 00.
        /// </summary>
        static public void Uint32ToByte(byte[] by, UInt32 index, UInt32 va)//四字节数据转byte
        {
            by[index] = (byte)(va >> 24);
            by[index + 1] = (byte)(va >> 16);
            by[index + 2] = (byte)(va >> 8);
            by[index + 3] = (byte)(va);
        }


    }
}
