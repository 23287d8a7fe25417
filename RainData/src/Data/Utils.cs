/*
 * Provides half-up rounding, numeric version comparison, a contract resolver that keeps or drops
 * named JSON properties, and socket reads. The text reads keep per-socket state in static
 * dictionaries. ReceiveData(socket, ...) looks up the socket's StringBuilder, ReadData appends
 * newly arrived bytes decoded with the socket's UTF-8 decoder, and GetData cuts the first complete
 * JSON object off the front of that text, leaving the rest for the next call. AbortThread and
 * ReceiveDataNew work on the thread and string-list dictionaries keyed by the same socket.
 */
using Newtonsoft.Json;
using RainUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using static Rain.Data.Definations;

namespace Rain.Data
{
    public static class Utils
    {
        /// <summary>
        /// 自定义会保留指定位数的函数
        /// </summary>
        /// <param name="value">待要保留的小数</param>
        /// <param name="decimalPlaces"></param>
        /// <returns>返回保留指定位数的值</returns>
        public static double RoundWithDecimalPlaces(double value, int decimalPlaces)
        {
            double powers = 1;

            if (decimalPlaces > 0)
            {
                powers = Math.Pow(10, decimalPlaces);
                value = value * powers;
            }

            value = value + 0.5;
            value = Math.Floor(value);

            if (powers > 1)
            {
                value = value / powers;
            }
            return value;
        }
        /// <summary>
        /// Returns true only when newVersion is numerically greater than currentVersion; equal
        /// versions, or a part too large for an int, give false. Both strings are cut to their
        /// leading digits and dots, split on dots with empty parts dropped, and the shorter list is
        /// padded with "0". Example: new "1.10" against current "1.9.1" pads news to [1, 10, 0];
        /// the first parts tie and 10 - 9 &gt; 0, so the result is true.
        /// </summary>
        public static bool VersionCompare(string newVersion, string currentVersion)
        {
            string currentVersionStr = EscapeCharacter(currentVersion);
            string newVersionStr = EscapeCharacter(newVersion);

            char[] splitChar = new[] { '.' };
            string[] currents = currentVersionStr.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
            string[] news = newVersionStr.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

            int parsCount = 0;

            if (currents.Length == news.Length)
            {
                parsCount = currents.Length;
            }
            else if (currents.Length < news.Length)
            {
                parsCount = ComplementElements(ref currents, news);
            }
            else
            {
                parsCount = ComplementElements(ref news, currents);
            }

            for (int i = 0; i < parsCount; i++)
            {
                try
                {
                    int result = CompareStr(news[i], currents[i]);

                    if (result > 0) return true;
                    if (result < 0) return false;
                    continue;

                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Pads less with "0" up to the length of more, replacing the caller's array through ref.
        /// It returns more's length, which is the number of parts compared.
        /// </summary>
        private static int ComplementElements(ref string[] less, string[] more)
        {
            int morelength = more.Length;
            int lesslength = less.Length;
            if (lesslength < morelength)
            {
                string[] result = new string[morelength];
                for (int i = 0; i < lesslength; i++)
                {
                    result[i] = less[i];
                }
                for (int j = lesslength; j < morelength; j++)
                {
                    result[j] = "0";
                }
                less = result;
            }
            return morelength;
        }
        /// <summary>
        /// Keeps only the prefix made of digits and dots: "1.2.3-beta" becomes "1.2.3", while
        /// "v1.2" becomes empty because its first character already stops the scan.
        /// </summary>
        private static string EscapeCharacter(string str)
        {
            int i = 0;
            for (; i < str.Length; i++)
            {
                if ((str[i] < '0' || str[i] > '9') && str[i] != '.')
                    break;
            }
            return str.Substring(0, i);
        }
        /// <summary>
        /// The result is positive, zero or negative as aStr is above, equal to or below bStr as
        /// integers. Convert.ToInt32 throws on a part too large for an int, and VersionCompare
        /// catches that.
        /// </summary>
        private static int CompareStr(string aStr, string bStr)
        {
            return Convert.ToInt32(aStr) - Convert.ToInt32(bStr);
        }


        /// <summary>  
        /// 控制每次接收数据包大小  
        /// </summary>  
        public static int BUFFERLENGTH = 1024;

        /// <summary>
        /// Keeps only the properties named in props when retain is true, or drops them when it is
        /// false. Matching uses the JSON name after any JsonProperty renaming and is
        /// case-sensitive.
        /// </summary>
        public class LimitPropsContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            string[] props = null;
            bool retain;//true,保留指定的属性；false,过滤掉指定的字段  
            public LimitPropsContractResolver(string[] props, bool retain = true)
            {
                this.props = props;
                this.retain = retain;
            }
            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                IList<Newtonsoft.Json.Serialization.JsonProperty> list = base.CreateProperties(type, memberSerialization);
                return list.Where(p =>
                {
                    if (retain)
                        return props.Contains(p.PropertyName);

                    return !props.Contains(p.PropertyName);
                }).ToList();
            }
        }

        /// <summary>
        /// Fills resultTotal from the socket and returns its total count, including anything it
        /// held before the call. A read that fills the buffer is appended whole and another read
        /// follows; the first shorter read appends only count bytes and ends the loop. Example:
        /// 2500 bytes arriving as reads of 1024, 1024 and 452 add 2500 bytes. A null or empty
        /// buffer is replaced through ref with one of BUFFERLENGTH bytes.
        /// </summary>
        public static int ReceiveData(System.Net.Sockets.Socket clientSocket, ref List<byte> resultTotal, ref byte[] buffer)
        {
            
            if (buffer == null || buffer.Length == 0)
                buffer = new byte[BUFFERLENGTH];

            while (true)
            {
                int count = clientSocket.Receive(buffer);
                if (count < buffer.Length)
                {
                    if (count > 0)
                    {    
                        List<byte> resultPerRead = new List<byte>(buffer);
                        resultPerRead.RemoveRange(count, buffer.Length - count);
                        resultTotal.AddRange(resultPerRead);
                    }
                    break;
                }
                else
                {
                    resultTotal.AddRange(buffer);
                }
            }

            return resultTotal.Count;
        }

        /// <summary>
        /// Holds the per-socket state used by the receive methods, keyed by the Socket object.
        /// Among the methods here, only AbortThread removes an entry, and only from the thread
        /// dictionary.
        /// </summary>
        static Dictionary<System.Net.Sockets.Socket, StringBuilder> _BufferHash = new Dictionary<System.Net.Sockets.Socket, StringBuilder>();
        static Dictionary<System.Net.Sockets.Socket, List<string>> _DataHash = new Dictionary<System.Net.Sockets.Socket, List<string>>();
        static Dictionary<System.Net.Sockets.Socket, Thread> _ThreadHash = new Dictionary<System.Net.Sockets.Socket, Thread>();
        static Dictionary<System.Net.Sockets.Socket, Decoder> _DecoderHash = new Dictionary<System.Net.Sockets.Socket, Decoder>();
        /// <summary>
        /// 接收整个Json数据
        /// </summary>
        /// <param name="clientSocket">客户端连接Socket</param>
        /// <param name="ignoreInvalidData">是否自动忽略无效数据</param>
        /// <returns></returns>
        public static string ReceiveData(System.Net.Sockets.Socket clientSocket, bool ignoreInvalidData = false, LogHandler logHandler = null)
        {
            // Leftover text from an earlier call is tried first, so an object already buffered is
            // returned without touching the socket. Only when that yields nothing does the method
            // read more and try again.
            if (!_BufferHash.ContainsKey(clientSocket))
                _BufferHash[clientSocket] = new StringBuilder();

            StringBuilder sbBuffer = _BufferHash[clientSocket];

            string sData = null;
            if (sbBuffer.Length > 0)
            {
                sData = GetData(clientSocket, sbBuffer, ignoreInvalidData, 1, logHandler);//尝试一次
                if (string.IsNullOrEmpty(sData))
                    ReadData(clientSocket, sbBuffer);
                else
                    return sData;
            }
            else
            {
                ReadData(clientSocket, sbBuffer);
            }

            // Returns the extracted object, an empty string when reading ends before any object
            // closes, or null after an error that GetData does not recover from.
            return GetData(clientSocket, sbBuffer, ignoreInvalidData, 1, logHandler);
        }
        public static void StartReceiveData(System.Net.Sockets.Socket clientSocket)
        {
            List<string> dataList = null;
            // The thread body wraps the socket in a NetworkStream and reads consecutive top-level
            // JSON values, re-serialising each one into a string for dataList. A value that fails
            // to deserialise is skipped, and the outer loop starts over with a new stream when the
            // reader ends or another error occurs. A ThreadAbortException, as raised by the Abort
            // call in AbortThread, ends the loop.
            Thread thRec = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        System.Net.Sockets.NetworkStream tcpStream = new System.Net.Sockets.NetworkStream(clientSocket);
                        StringBuilder buf = new StringBuilder();
                        using (JsonTextReader jsonReader = new JsonTextReader(new System.IO.StreamReader(tcpStream, Encoding.UTF8)))
                        {
                            // SupportMultipleContent lets one reader return value after value from
                            // a stream that carries several JSON documents back to back.
                            jsonReader.SupportMultipleContent = true;

                            JsonSerializer ser = new JsonSerializer();
                            ser.DefaultValueHandling = DefaultValueHandling.Ignore;

                            while (true)
                            {
                                if (!jsonReader.Read())
                                {
                                    break;
                                }
                                try
                                {
                                    dataList.Add(JsonConvert.SerializeObject(ser.Deserialize(jsonReader)));
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch(ThreadAbortException)
                    {
                        break;
                    }
                    catch
                    {
                    }
                }

            });
        }
        /// <summary>
        /// Aborts and forgets the thread recorded for the socket while holding a lock on
        /// _ThreadHash. A socket with no entry is ignored, and every exception is swallowed.
        /// </summary>
        public static void AbortThread(System.Net.Sockets.Socket clientSocket)
        {
            try
            {
                lock (_ThreadHash)
                {
                    if (_ThreadHash.ContainsKey(clientSocket))
                    {
                        _ThreadHash[clientSocket].Abort();
                        _ThreadHash.Remove(clientSocket);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocks, checking every 50 ms, until the socket has a queued string, then removes and
        /// returns the oldest one while holding a lock on that socket's list.
        /// </summary>
        public static string ReceiveDataNew(System.Net.Sockets.Socket clientSocket)
        {
            while(!_DataHash.ContainsKey(clientSocket) || _DataHash[clientSocket].Count == 0)
            {
                System.Threading.Thread.Sleep(50);
            }

            List<string> lsData = _DataHash[clientSocket];
            lock(lsData)
            {
                string sData = lsData[0];
                lsData.RemoveAt(0);
                return sData;
            }
        }

        /// <summary>
        /// Waits until data arrives or the socket stops being connected, then drains what the
        /// stream reports as available in 1024-byte reads, keeping only the bytes each read
        /// returned. When the peer has closed, the Disconnect call makes Connected false and ends
        /// the wait.
        /// </summary>
        private static void ReadData(System.Net.Sockets.Socket clientSocket, StringBuilder sbBuffer)
        {
            System.Net.Sockets.NetworkStream tcpStream = new System.Net.Sockets.NetworkStream(clientSocket);
            while (clientSocket.Connected && !tcpStream.DataAvailable)
            {
                // Readable with nothing to read means the peer has closed: drop the socket too.
                if (clientSocket.Poll(0, System.Net.Sockets.SelectMode.SelectRead) && clientSocket.Available == 0)
                    clientSocket.Disconnect(false);
                System.Threading.Thread.Sleep(100);
            }

            int nbytes = -1;
            byte[] bBuf = new byte[1024];
            List<byte> lsResult = new List<byte>();
            while (tcpStream.DataAvailable)
            {
                nbytes = tcpStream.Read(bBuf, 0, bBuf.Length);
                if (nbytes > 0)
                    lsResult.AddRange(bBuf.Take(nbytes));
                bBuf = new byte[1024];
            }
            // The socket's decoder keeps the bytes of a multibyte UTF-8 character split across reads
            // until the rest arrives.
            if (!_DecoderHash.ContainsKey(clientSocket))
                _DecoderHash[clientSocket] = Encoding.UTF8.GetDecoder();
            // GetMaxCharCount sizes an array that can hold every character the bytes could decode
            // to, and only the count that GetChars reports is appended.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(lsResult.Count)];
            sbBuffer.Append(chars, 0, _DecoderHash[clientSocket].GetChars(lsResult.ToArray(), 0, lsResult.Count, chars, 0));
        }

        /// <summary>
        /// Copies tokens from the buffered text into jBuider while counting object starts and ends,
        /// and stops at the first token after which the counts match; for text that starts with
        /// '{', that is its closing '}'. The returned string is the object as rewritten by
        /// JsonTextWriter, without the original whitespace, and the consumed text is cut from the
        /// front of sbBuffer.
        /// </summary>
        private static string GetData(System.Net.Sockets.Socket clientSocket, StringBuilder sbBuffer, bool ignoreInvalidData = false, int retryTimes = 1, LogHandler logHandler = null)
        {
            int open = 0;
            int close = 0;

            int lineResult = -1;
            int postionResult = -1;

            try
            {
                StringBuilder jBuider = new StringBuilder();
                using (JsonTextReader jsonReader = new JsonTextReader(new System.IO.StringReader(sbBuffer.ToString())))
                using (System.IO.StringWriter sw = new System.IO.StringWriter(jBuider))
                using (JsonTextWriter jsonWriter = new JsonTextWriter(sw))
                {
                    while (jsonReader.Read())
                    {
                        switch (jsonReader.TokenType)
                        {
                            case JsonToken.StartObject:
                                open++;
                                jsonWriter.WriteStartObject();
                                break;
                            case JsonToken.StartArray:
                                jsonWriter.WriteStartArray();
                                break;
                            case JsonToken.EndObject:
                                close++;
                                jsonWriter.WriteEndObject();
                                break;
                            case JsonToken.EndArray:
                                jsonWriter.WriteEndArray();
                                break;
                            case JsonToken.Null:
                                jsonWriter.WriteNull();
                                break;
                            case JsonToken.PropertyName:
                                jsonWriter.WritePropertyName(jsonReader.Value.ToString());
                                break;
                            default:
                                jsonWriter.WriteValue(jsonReader.Value);
                                break;
                        }
                        if (open == close)
                        {
                            lineResult = jsonReader.LineNumber;
                            postionResult = jsonReader.LinePosition;
                            break;
                        }
                    }
                }

                // No matching end was seen, so sbBuffer is left whole and the empty string tells
                // ReceiveData that nothing was extracted.
                if (lineResult == -1)
                    return string.Empty;

                string[] sBufferLines = sbBuffer.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);

                string sNewBuffer = sBufferLines[lineResult - 1].Substring(postionResult);//保留最后一行里不匹配的部分。
                sbBuffer.Clear();
                sbBuffer.Append(sNewBuffer);
                int lastLen = sbBuffer.Length;

                //保留其他行
                for (int i = lineResult; i < sBufferLines.Length; i++)
                {
                    // The lines after the object's last line are joined again with CR LF, which
                    // Split removed. None is added while sbBuffer is empty or when it already ends
                    // in '\n'.
                    if (lastLen > 0 && sbBuffer[lastLen-1] != '\n')
                    {
                        sbBuffer.Append("\r\n");
                    }
                    sbBuffer.Append(sBufferLines[i]);
                    lastLen = sbBuffer.Length;
                }

                return jBuider.ToString();
            }
            catch (Exception x)
            {
                // Without ignoreInvalidData, or with nothing buffered, the error returns null and
                // sbBuffer keeps the same text for the next call to parse again.
                if (!ignoreInvalidData || sbBuffer.Length <= 0)
                    return null;

                string sbBuf = sbBuffer.ToString();
                if (x is JsonReaderException)
                {
                    JsonReaderException jse = x as JsonReaderException;

                    lineResult = jse.LineNumber;
                    postionResult = jse.LinePosition;

                    // When the error falls where a '}' is directly followed by '{' on the first
                    // line, a comma is inserted between the two objects and extraction is retried.
                    // retryTimes bounds this recursion, and ReceiveData passes 1, so it allows one
                    // retry.
                    if (lineResult == 1 && postionResult > 0 && postionResult < sbBuf.Length && sbBuf[postionResult - 1] == '}' && sbBuf[postionResult] == '{' && retryTimes > 0)
                    {
                        sbBuffer.Insert(postionResult, ',');
                        return GetData(clientSocket, sbBuffer, ignoreInvalidData, retryTimes - 1, logHandler);
                    }
                    else
                    {
                        //出错就剔除第一组json行
                        int idxLine0 = sbBuf.IndexOf("\r\n");
                        if (idxLine0 >= 0)
                        {
                            logHandler?.Invoke("ReceiveData gets invalid Json text(): " + sbBuf.Substring(0, idxLine0 + 2), Definations.LogLevel.debug);
                            // If the bad first line, with its CR LF, is the whole buffer, the
                            // buffer is emptied and null is returned. Otherwise the line is
                            // removed and parsing retried while retries remain. With no retries
                            // left, or no CR LF in the buffer, the text stays and null is
                            // returned.
                            if (sbBuffer.Length <= idxLine0 + 2)
                            {
                                sbBuffer.Clear();
                                return null;
                            }

                            if (retryTimes > 0)
                            {
                                sbBuffer.Remove(0, idxLine0 + 2);
                                return GetData(clientSocket, sbBuffer, ignoreInvalidData, retryTimes - 1, logHandler);
                            }
                        }
                    }
                }
            }

            return null;
        }

    }
}
