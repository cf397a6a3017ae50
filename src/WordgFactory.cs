/*
 * Builds strings of random Chinese characters. CreateRegionCode assembles one random two-byte code
 * per character from four random hex digits, and GetRandomChinese decodes each pair with the
 * gb2312 encoding and joins the results.
 */
using System;
using System.Linq;
using System.Text;

namespace HtmlService.SearchEngine
{
    public class WordgFactory
    {
        public WordgFactory() { }
        /// <summary>
        /// Returns exactly strlength decoded characters; zero gives an empty string.
        /// </summary>
        public string GetRandomChinese(int strlength)
        {
            Encoding gb = Encoding.GetEncoding("gb2312");  //解析编码类型 
            object[] bytes = CreateRegionCode(strlength);
            var sb = new StringBuilder();
            for (int i = 0; i < strlength; i++)
            {
                // Each element is the two-byte array built in CreateRegionCode, so each iteration
                // yields one character.
                string str = gb.GetString((byte[])bytes[i]);
                sb.Append(str);
            }
            return sb.ToString();
        }
        private object[] CreateRegionCode(int strlength)
        {
            //定义一个字符串数组储存汉字编码的组成元素 

            string[] rBase = new String[16] { "0", "1", "2", "3", "4", "5",
            "6", "7", "8", "9", "a", "b", "c", "d", "e", "f" };

            Random rnd = new Random();

            // Each slot receives a two-element byte array, one per character to be produced.
            object[] bytes = new object[strlength];

            /*每循环一次产生一个含两个元素的十六进制字节数组，并将其放入bytes数组中 

            每个汉字有四个区位码组成 

            区位码第1位和区位码第2位作为字节数组第一个元素 

            区位码第3位和区位码第4位作为字节数组第二个元素 

            */

            for (int i = 0; i < strlength; i++)//区位码第1位 

            {
                // Upper bound is exclusive, so the first hex digit is b, c or d.
                int r1 = rnd.Next(11, 14);
                string str_r1 = rBase[r1].Trim();
                //区位码第2位 

                rnd = new Random(r1 * unchecked((int)DateTime.Now.Ticks) + i);

                // 更换随机数发生器的 

                // 种子避免产生重复值 

                int r2;
                // After a first digit of d the second is limited to 0–6, so the first byte stays
                // between 0xB0 and 0xD6.
                if (r1 == 13)
                {
                    r2 = rnd.Next(0, 7);
                }
                else
                {
                    r2 = rnd.Next(0, 16);
                }
                string str_r2 = rBase[r2].Trim();


                //区位码第3位 

                rnd = new Random(r2 * unchecked((int)DateTime.Now.Ticks) + i);

                // The third hex digit is a through f, keeping the second byte at 0xA0 or above.
                int r3 = rnd.Next(10, 16);
                string str_r3 = rBase[r3].Trim();

                //区位码第4位 

                rnd = new Random(r3 * unchecked((int)DateTime.Now.Ticks) + i);
                int r4;
                // Excluding 0 after a and f after f keeps the second byte between 0xA1 and 0xFE.
                if (r3 == 10)
                {
                    r4 = rnd.Next(1, 16);
                }
                else if (r3 == 15)
                {
                    r4 = rnd.Next(0, 15);
                }
                else
                {
                    r4 = rnd.Next(0, 16);
                }
                string str_r4 = rBase[r4].Trim();

                //定义两个字节变量存储产生的随机汉字区位码 

                byte byte1 = Convert.ToByte(str_r1 + str_r2, 16);

                // Parses the two hex digits as one byte; for example "b" and "0" give 0xB0, which
                // is 176.
                byte byte2 = Convert.ToByte(str_r3 + str_r4, 16);

                //将两个字节变量存储在字节数组中 

                byte[] str_r = new byte[] { byte1, byte2 };

                //将产生的一个汉字的字节数组放入object数组中 

                bytes.SetValue(str_r, i);

            }

            //返回汉字编码 

            return bytes;
        }
    }
}
