/*
 * Splits a byte buffer into TLV items and joins items back into bytes. The tag is 1 byte. The
 * length field is 1 byte with dataType 0 or the parameterless constructor, and 2 bytes otherwise.
 * Parse and Construct must use the widths the data was built with.
 */
using IOConfigTool.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADAParser
{
    public class TLVPackage
    {
        WriteLog writeLog = new WriteLog();
        public int TagSize;
        public int LengthSize;
        public TLVPackage(int dataType)
        {
            TagSize = 1;
            if (dataType == 0)
            {
                TagSize = 1;
                LengthSize = 1;
            }

            else
            {
                TagSize = 1;
                LengthSize = 2;
            }
        }

        public TLVPackage()
        {
            TagSize = 1;
            LengthSize = 1;
        }

        /// <summary>
        /// 将byte[] 解析为TLV的数据结构
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public List<TLVEntity> Parse(byte[] buffer, int dataLen)
        {
            List<TLVEntity> list = new List<TLVEntity>();

            int index = 0;



            // Reads items until index reaches dataLen, so bytes past dataLen in a larger buffer
            // are ignored.
            while (index < dataLen)
            {

                TLVEntity entity = new TLVEntity();

                //Tag
                entity.Tag = GetTag(buffer, index);

                index += entity.Tag.Length;


                //Length
                entity.Length = GetLength(buffer, index);

                index += entity.Length.Length;

                //Value
                int length = entity.LengthValue;

                // Take and Skip stop at the buffer end, so a value cut short comes back with fewer
                // bytes. For example, with index 3, length 5 and a 6-byte buffer, the value has 3
                // bytes, and index advances by the bytes actually read.
                entity.Value = buffer.Take(index + length).Skip(index).ToArray();

                // This check runs after the copy. Any value longer than 1024 bytes discards every
                // item parsed so far.
                if (length > GlobalVar.MAX_PARA_DATA_LEN)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Common_1"));
                    return new List<TLVEntity>();
                }

                index += entity.Value.Length;

                list.Add(entity);//将本次解析层次化的数据存入list中

            }

            return list;
        }


        /// <summary>
        /// 获取Tag
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetTag(byte[] bytes, int index)
        {
            if (bytes.Length < index + 1) throw new ArgumentException(TranslationManagerUtil.GenerateLog("Common_2"));


            return bytes.Take(index + TagSize).Skip(index).ToArray();

        }

        /// <summary>
        /// 获取Length
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetLength(byte[] bytes, int index)
        {
            // Only one remaining byte is checked. With a 2-byte length and one byte left, the
            // returned Length has one byte and LengthValue reads it as a 1-byte length.
            if (bytes.Length < index + 1) throw new ArgumentException(TranslationManagerUtil.GenerateLog("Common_2"));

            return bytes.Take(index + LengthSize).Skip(index).ToArray();
        }


        public byte[] Construct(List<TLVEntity> list)
        {
            // Output is assembled in a fixed 4096-byte buffer and trimmed to index at the end. A
            // larger total makes Array.Copy throw.
            byte[] buffer = new byte[4096];

            int index = 0;

            int valLen = 0;
            int count = 0;
            while (count < list.Count())
            {
                valLen = 0;
                TLVEntity entity = list[count];

                Array.Copy(entity.Tag, 0, buffer, index, entity.Tag.Length);

                index += TagSize;

                // Copies LengthSize bytes, so every Length array must be at least that long, and
                // Value must hold LengthValue bytes.
                Array.Copy(entity.Length, 0, buffer, index, LengthSize);

                index += entity.Length.Length;

                //value
                valLen = entity.LengthValue;

                Array.Copy(entity.Value, 0, buffer, index, valLen);

                index += valLen;

                count++;
            }

            byte[] bufstr = new byte[index];

            Array.Copy(buffer, 0, bufstr, 0, index);

            return bufstr;
        }

    }
}
