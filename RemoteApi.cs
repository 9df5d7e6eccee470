/*
 * Builds GET requests with query strings for a set of configured server scripts behind a ranking
 * board, and parses their plain-text replies. LoadConfig copies board and profile values into
 * public fields that most request builders read, and Login stores the server-assigned id in
 * RecordId, which the later record, list and data calls send as hiscore_id. All requests go
 * through FetchWithRetry, which calls FetchText up to five times and strips a "length," prefix
 * from the reply. LoadQueue and DequeueItem share a private list: LoadQueue appends
 * backslash-separated items and advances SequenceNumber, and DequeueItem takes them out in arrival
 * order. SendValues and DequeueItem carry integer arrays as Base64 through KeyMap.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

public sealed class RemoteApi
{
    private string submitUrl = ServerScripts.SubmitUrl;
    private string recordUrl = ServerScripts.RecordUrl;
    private string listUrl = ServerScripts.ListUrl;
    private string dataUrl = ServerScripts.DataUrl;
    private string queryUrl = ServerScripts.QueryUrl;
    private string extraUrl1 = ExtraServerUrls.MainUrl;
    private string extraUrl2 = ExtraServerUrls.BackupUrl;
    private string reportUrl = ResourceKeys.ReportUrl;
    private string recordPageUrl = ResourceKeys.RecordPageUrl;

    /// <summary>
    /// Filled at the end by LoadQueue and drained from index 0 by DequeueItem, so items come out
    /// first in, first out.
    /// </summary>
    private List<string> queue = new List<string>();

    public int[] keyParts = new int[2];

    public int BoardMode;
    public int BoardCourse;
    public int BoardReverse;

    public int MessageGroup;

    /// <summary>
    /// Sent as max_num by LoadQueue and replaced by the number before the first comma of each
    /// non-empty reply.
    /// </summary>
    public int SequenceNumber;

    /// <summary>
    /// Starts at -1 and is replaced by the first field of each ReadPageList reply; only values
    /// above zero are sent as max_num, so the first call leaves it out.
    /// </summary>
    public int Cursor = -1;
    public string PlayerName = string.Empty;
    public string Name1 = string.Empty;
    public string Car = string.Empty;
    public string Cycle = string.Empty;
    public int RecordId;
    public string End = string.Empty;
    public string Name0 = string.Empty;
    public string Name3 = string.Empty;
    public string CustomerCode = string.Empty;

    public RemoteApi()
    {
    }

    /// <summary>
    /// Call this before Login and the other methods that read the Board or profile fields;
    /// otherwise they send the defaults of 0 and empty strings.
    /// </summary>
    public void LoadConfig()
    {
        BoardMode = RankingBoard.Mode;
        BoardCourse = RankingBoard.Course;
        BoardReverse = RankingBoard.Reverse;
        PlayerName = AppSettings.PlayerProfile.PlayerName;
        Name1 = AppSettings.PlayerProfile.Name1;
        RecordId = AppSettings.PlayerProfile.RecordId;
        End = AppSettings.PlayerProfile.End;
        Name0 = AppSettings.PlayerProfile.Name0;
        Name3 = AppSettings.PlayerProfile.Name3;
        Car = AppSettings.PlayerProfile.Car;
        Cycle = AppSettings.PlayerProfile.Cycle;
        CustomerCode = AppSettings.PlayerProfile.CustomerCode;
    }

    /// <summary>
    /// Empty profile strings and a RecordId of zero or less are left out of the query. A reply of
    /// "90" or "91" shows a message and returns false. An empty reply, from a failed fetch or a
    /// length mismatch, returns false without a message.
    /// </summary>
    public bool Login()
    {
        string reply = String.Empty;

        string url = submitUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        if (Name1 != String.Empty)
        {
            url += "&name1=" + EncodeValue(Name1);
        }
        if (Car != String.Empty)
        {
            url += "&car=" + EncodeValue(Car);
        }
        if (Cycle != String.Empty)
        {
            url += "&cycle=" + EncodeValue(Cycle);
        }
        if (PlayerName != String.Empty)
        {
            url += "&name2=" + EncodeValue(PlayerName);
        }
        if (RecordId > 0)
        {
            url += "&time=" + RecordId.ToString();
        }
        url += "&start=";
        // End and Name0 are appended without encoding, unlike the optional fields.
        url += "&end=" + End;
        url += "&name0=" + Name0;
        if (Name3 != String.Empty)
        {
            url += "&name3=" + EncodeValue(Name3);
        }
        if (CustomerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(CustomerCode);
        }

        reply = FetchWithRetry(url);
        // The record id is cleared before the reply is checked, so every failed login leaves
        // RecordId at -1 and later calls send hiscore_id=-1.
        RecordId = -1;

        if (reply == "90")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 3));
            return false;
        }
        if (reply == "91")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 2));
            return false;
        }
        if (reply == String.Empty)
        {
            return false;
        }
        // int.Parse throws FormatException on a reply that is not a whole number, and nothing here
        // catches it.
        RecordId = int.Parse(reply);
        return true;
    }

    public bool ConfirmRecord()
    {
        return ConfirmRecord(String.Empty);
    }
    /// <summary>
    /// Sends the same query twice, first with exec=0 and then with exec=1, in that order. Both
    /// replies are ignored, so this returns true even when both fetches fail.
    /// </summary>
    public bool ConfirmRecord(string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        url += "&Create=";
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        FetchWithRetry(url + "&exec=0");
        FetchWithRetry(url + "&exec=1");
        return true;
    }

    public string FetchStatus()
    {
        return FetchStatusFor(String.Empty);
    }
    /// <summary>
    /// Unlike FetchNotice, this sends Create and an optional customer code, and it sends no exec
    /// flag.
    /// </summary>
    public string FetchStatusFor(string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        url += "&Create=";
        return FetchWithRetry(url);
    }

    public string FetchNotice()
    {
        string url = recordUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        url += "&exec=0";
        return FetchWithRetry(url);
    }

    public string RequestItem(int groupId)
    {
        return RequestItem(groupId, String.Empty);
    }
    public string RequestItemFor(string customerCode)
    {
        return RequestItem(-1, customerCode);
    }
    /// <summary>
    /// The RequestItem(int) overload sends an empty customer code, so customer_code is left out.
    /// </summary>
    public string RequestItem(int groupId, string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        url += "&Create=";
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        // Pass -1 to leave out the group, as RequestItemFor does.
        if (groupId > -1)
        {
            url += "&hiscore_group_id=" + groupId.ToString();
        }
        return FetchWithRetry(url);
    }

    public string QueryBoard()
    {
        // Sends only the board values and culture from AppendBoardInfo; RecordId is not included.
        string url = AppendBoardInfo(queryUrl);
        return FetchWithRetry(url);
    }
    /// <summary>
    /// This reads the RankingBoard values directly, not the Board fields, so it works before LoadConfig. The
    /// given url must not already hold a query, since "?" is appended.
    /// </summary>
    public string AppendBoardInfo(string url)
    {
        url += "?mode=" + RankingBoard.Mode.ToString();
        url += "&course=" + RankingBoard.Course.ToString();
        url += "&reverse=" + RankingBoard.Reverse.ToString();
        url += "&cu=" + Suffix.Culture;
        return url;
    }
    /// <summary>
    /// Only builds the URL and fetches nothing. With hiscoreId 12 and randomNum 0, random_num is
    /// left out and the result ends in "&amp;cu=" plus the culture, then "&amp;hiscore_id=12".
    /// </summary>
    public string BuildRecordUrl(int hiscoreId, int randomNum)
    {
        string url = AppendBoardInfo(recordPageUrl);
        if (randomNum > 0)
        {
            url += "&random_num=" + randomNum.ToString();
        }
        url += "&hiscore_id=" + hiscoreId.ToString();
        return url;
    }
    /// <summary>
    /// Success needs the stripped reply to be exactly "1". Any other reply, including the empty
    /// string after a failed fetch, shows message (12, 2) and returns false.
    /// </summary>
    public bool SubmitReport(int hiscoreId, string name, string mode)
    {
        string url = AppendBoardInfo(reportUrl);
        url += "&hiscore_id=" + hiscoreId.ToString();
        url += "&name=" + EncodeValue(name);
        url += "&mode=" + EncodeValue(mode);
        if (Name1 != String.Empty)
        {
            url += "&name1=" + EncodeValue(Name1);
        }
        if (Car != String.Empty)
        {
            url += "&car=" + EncodeValue(Car);
        }
        if (Cycle != String.Empty)
        {
            url += "&cycle=" + EncodeValue(Cycle);
        }
        if (FetchWithRetry(url) != "1")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 2));
            return false;
        }
        MessageBox.Show(AppSettings.GetMessage(12, 1));
        return true;
    }
    /// <summary>
    /// Uses the same "1" success rule as SubmitReport. The profile Name1, Car and Cycle go after
    /// the car and cycle arguments when they are non-empty, and RecordId is added as a further
    /// hiscore_id when it is positive.
    /// </summary>
    public bool SubmitDetailedReport(int hiscoreId, int ers, int eas, int elr, int ela, int eld, int eob, int dop, int dwt, string name, string car, string cycle, string nit, string tea, string mode)
    {
        string url = AppendBoardInfo(reportUrl);
        url += "&hiscore_id=" + hiscoreId.ToString();
        url += "&ers=" + ers.ToString();
        url += "&eas=" + eas.ToString();
        url += "&elr=" + elr.ToString();
        url += "&ela=" + ela.ToString();
        url += "&eld=" + eld.ToString();
        url += "&eob=" + eob.ToString();
        url += "&dop=" + dop.ToString();
        url += "&dwt=" + dwt.ToString();
        url += "&name=" + EncodeValue(name);
        url += "&car=" + EncodeValue(car);
        url += "&cycle=" + EncodeValue(cycle);
        url += "&nit=" + EncodeValue(nit);
        url += "&tea=" + EncodeValue(tea);
        url += "&mode=" + EncodeValue(mode);
        if (Name1 != String.Empty)
        {
            url += "&name1=" + EncodeValue(Name1);
        }
        if (Car != String.Empty)
        {
            url += "&car=" + EncodeValue(Car);
        }
        if (Cycle != String.Empty)
        {
            url += "&cycle=" + EncodeValue(Cycle);
        }
        if (RecordId > 0)
        {
            url += "&hiscore_id=" + RecordId.ToString();
        }
        if (FetchWithRetry(url) != "1")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 2));
            return false;
        }
        MessageBox.Show(AppSettings.GetMessage(12, 1));
        return true;
    }

    /// <summary>
    /// The reply is split on backslashes: the first field becomes the new Cursor and the rest are
    /// returned. A reply of "40\a\b" sets Cursor to 40 and returns {"a", "b"}. An empty reply
    /// splits to one empty part, so Cursor takes KeyMap.ParseInt of "" and an empty array is
    /// returned.
    /// </summary>
    public string[] ReadPageList()
    {
        int i;
        string url = listUrl;
        string[] items = new string[0];

        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        if (Cursor > 0)
        {
            url += "&max_num=" + Cursor.ToString();
        }
        url += "&Create=";
        string[] parts = FetchWithRetry(url).Split('\\');
        Cursor = KeyMap.ParseInt(parts[0]);
        if (parts.Length < 2)
        {
            return items;
        }

        items = new string[parts.Length - 1];
        for (i = 0; i < parts.Length - 1; i++)
        {
            items[i] = parts[i + 1];
        }
        return items;
    }

    public string FetchPageWindow(string customerCode, int maxNum)
    {
        return FetchPageWindow(customerCode, maxNum, 0);
    }
    public string FetchPageWindow(int maxNum, int frontNum)
    {
        return FetchPageWindow(String.Empty, maxNum, frontNum);
    }
    /// <summary>
    /// Always sends both max_num and front_num. The shorter overloads fill in an empty customer
    /// code or a frontNum of 0.
    /// </summary>
    public string FetchPageWindow(string customerCode, int maxNum, int frontNum)
    {
        string url = listUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        url += "&max_num=" + maxNum.ToString();
        url += "&Create=";
        url += "&front_num=" + frontNum.ToString();
        return FetchWithRetry(url);
    }
    /// <summary>
    /// An empty array sends empty data. Otherwise KeyMap.ToBytes output is turned into Base64 and
    /// URL-encoded here, then encoded again in SendData, so a Base64 '+' becomes "%2b" and then
    /// "%252b". A null array throws at values.Length.
    /// </summary>
    public string SendValues(int kind, int hiscoreId, int[] values)
    {
        string encoded = String.Empty;
        if (values.Length != 0)
        {
            encoded = Convert.ToBase64String(KeyMap.ToBytes(values));
            encoded = EncodeValue(encoded);
        }
        return SendData(kind, hiscoreId, encoded);
    }
    /// <summary>
    /// kind travels as max_num and MessageGroup as random_num. hiscore_id is added twice, first the
    /// given id and then RecordId.
    /// </summary>
    public string SendData(int kind, int hiscoreId, string data)
    {
        string url = dataUrl;
        data = EncodeValue(data);
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&random_num=" + MessageGroup.ToString();
        url += "&hiscore_id=" + hiscoreId.ToString();
        url += "&max_num=" + kind.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        url += "&Create=";
        url += "&data=" + data;
        return FetchWithRetry(url);
    }
    /// <summary>
    /// The reply is read as "next,item\item...". For "8,3,1\4,2", SequenceNumber becomes 8 and
    /// "3,1" and "4,2" are queued. Empty items from adjacent or trailing backslashes are skipped. A
    /// non-empty reply with no comma makes IndexOf return -1, and Substring then throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool LoadQueue()
    {
        string url;
        string reply = String.Empty;
        url = dataUrl;
        url += "?mode=" + BoardMode.ToString();
        url += "&course=" + BoardCourse.ToString();
        url += "&reverse=" + BoardReverse.ToString();
        url += "&random_num=" + MessageGroup.ToString();
        url += "&hiscore_id=" + RecordId.ToString();
        url += "&max_num=" + SequenceNumber.ToString();

        url += "&Create=";
        reply = FetchWithRetry(url);
        if (reply == String.Empty)
        {
            return false;
        }

        int index = reply.IndexOf(',');
        SequenceNumber = KeyMap.ParseInt(reply.Substring(0, index));
        reply = reply.Substring(index + 1);
        string[] items = reply.Split('\\');
        foreach (string item in items)
        {
            if (item.Length > 0)
            {
                queue.Add(item);
            }
        }
        return true;
    }
    /// <summary>
    /// The item is removed before it is parsed. A malformed item with fewer than two fields is
    /// therefore discarded and gives false, the same result as an empty queue. For "4,2", senderId
    /// is 4, kind is 2 and values is left unchanged.
    /// </summary>
    public bool DequeueItem(ref int senderId, ref int kind, ref int[] values)
    {
        if (queue.Count < 1)
        {
            return false;
        }
        string item = queue[0];
        queue.RemoveAt(0);

        string[] parts = item.Split(',');
        if (parts.Length < 2)
        {
            return false;
        }

        senderId = KeyMap.ParseInt(parts[0]);
        kind = KeyMap.ParseInt(parts[1]);
        // values is left unchanged when the third field is missing or empty. Otherwise it is
        // URL-decoded, then Base64-decoded, then passed to KeyMap.ToInts.
        if (parts.Length > 2 && parts[2].Length > 0)
        {
            byte[] bytes = Convert.FromBase64String(DecodeValue(parts[2]));
            values = KeyMap.ToInts(bytes);
        }
        return true;
    }

    /// <summary>
    /// The text is turned into UTF-8 bytes and then percent-encoded, so non-ASCII characters become
    /// multi-byte escapes and spaces become '+'.
    /// </summary>
    private string EncodeValue(string text)
    {
        return System.Web.HttpUtility.UrlEncode(System.Text.Encoding.GetEncoding("utf-8").GetBytes(text));
    }
    /// <summary>
    /// Takes the string's UTF-8 bytes and turns percent escapes and '+' back into the characters
    /// EncodeValue replaced.
    /// </summary>
    private string DecodeValue(string text)
    {
        System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
        return System.Web.HttpUtility.UrlDecode(encoding.GetBytes(text), encoding);
    }

    /// <summary>
    /// Each reply must be "length,payload". If the text before the first comma reads through
    /// KeyMap.ParseInt as 5, then "5,hello" returns "hello", while a payload of any other length returns
    /// empty at once without retrying.
    /// </summary>
    public string FetchWithRetry(string url)
    {
        int i;
        string result = String.Empty;

        //5 time try
        for (i = 0; i < 5; i++)
        {
            // An empty result, either from an exception in FetchText or from a blank body, stops
            // the loop at once and is returned as is.
            result = FetchText(url);
            if (result == String.Empty)
            {
                break;
            }

            // Only a non-empty reply with no comma, or with a comma as its first character, is
            // fetched again. After five such replies i reaches 5 and the result is empty.
            int comma = result.IndexOf(',');
            if (comma > 0)
            {
                int length = KeyMap.ParseInt(result.Substring(0, comma));
                result = result.Substring(comma + 1);
                if (length == result.Length)
                {
                    break;
                }

                //data error
                return String.Empty;
            }
        }
        if (i == 5)
        {
            //error
            return String.Empty;
        }

        return result;
    }
    /// <summary>
    /// Any exception, such as a malformed URL, a network failure or the WebException that
    /// GetResponse throws on an error status, is swallowed and gives an empty string.
    /// FetchWithRetry treats that empty string as a final failure.
    /// </summary>
    public string FetchText(string url)
    {
        string text = String.Empty;
        string data = String.Empty;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/4.0 (MSIE 6.0; Windows; yv9p";
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            if (stream != null)
            {
                // The body is read as UTF-8 and trimmed afterwards, so leading or trailing
                // whitespace and newlines do not count toward the length check in FetchWithRetry.
                data = new StreamReader(stream, Encoding.GetEncoding("utf-8")).ReadToEnd();
                stream.Close();
            }
            response.Close();
            data = data.Trim();
            text = data;
        }
        catch
        {
        }
        return text;
    }
}
