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
    private string reportUrl = ResourceKeys.LogPath;
    private string pageUrl = ResourceKeys.ConfigPath;

    /// <summary>
    /// LoadQueue fills this and DequeueItem drains it.
    /// </summary>
    private List<string> queue = new List<string>();

    public int[] keyParts = new int[2];

    public int ClientMajor;
    public int ClientMinor;
    public int ClientBuild;

    public int ModuleId;

    public int SequenceNumber;

    /// <summary>
    /// At -1 no max_num is sent until a reply sets Cursor above zero.
    /// </summary>
    public int Cursor = -1;
    public string LoginName = string.Empty;
    public string AccountEmail = string.Empty;
    public string DeviceToken = string.Empty;
    public string ClientSecret = string.Empty;
    public int SessionId;
    public string Country = string.Empty;
    public string Language = string.Empty;
    public string Region = string.Empty;
    public string Referrer = string.Empty;

    public RemoteApi()
    {
    }

    /// <summary>
    /// This must run before Login, since the fields default to empty or zero and empty fields are
    /// left out of the query.
    /// </summary>
    public void LoadConfig()
    {
        ClientMajor = RankingBoard.Mode;
        ClientMinor = RankingBoard.Course;
        ClientBuild = RankingBoard.Reverse;
        LoginName = AppSettings.bvj.adv;
        AccountEmail = AppSettings.bvj.aea;
        SessionId = AppSettings.bvj.adx;
        Country = AppSettings.bvj.aed;
        Language = AppSettings.bvj.aee;
        Region = AppSettings.bvj.aec;
        DeviceToken = AppSettings.bvj.ady;
        ClientSecret = AppSettings.bvj.adz;
        Referrer = AppSettings.bvj.aeb;
    }

    public bool Login()
    {
        string str = String.Empty;

        string id = submitUrl;
        id += "?mode=" + ClientMajor.ToString();
        id += "&course=" + ClientMinor.ToString();
        id += "&reverse=" + ClientBuild.ToString();
        if (AccountEmail != String.Empty)
        {
            id += "&name1=" + EncodeValue(AccountEmail);
        }
        if (DeviceToken != String.Empty)
        {
            id += "&car=" + EncodeValue(DeviceToken);
        }
        if (ClientSecret != String.Empty)
        {
            id += "&cycle=" + EncodeValue(ClientSecret);
        }
        if (LoginName != String.Empty)
        {
            id += "&name2=" + EncodeValue(LoginName);
        }
        if (SessionId > 0)
        {
            id += "&time=" + SessionId.ToString();
        }
        id += "&start=";
        // Country and Language are appended without encoding, unlike the optional fields.
        id += "&end=" + Country;
        id += "&name0=" + Language;
        if (Region != String.Empty)
        {
            id += "&name3=" + EncodeValue(Region);
        }
        if (Referrer != String.Empty)
        {
            id += "&customer_code=" + EncodeValue(Referrer);
        }

        str = FetchWithRetry(id);
        // The session is cleared before the reply is checked, so every failed login leaves
        // SessionId at -1 and later calls send hiscore_id=-1.
        SessionId = -1;

        if (str == "90")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 3));
            return false;
        }
        if (str == "91")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 2));
            return false;
        }
        if (str == String.Empty)
        {
            return false;
        }
        // A reply other than "90", "91" or empty must be an integer, or int.Parse throws
        // FormatException.
        SessionId = int.Parse(str);
        return true;
    }

    public bool ValidateSession()
    {
        return SendHeartbeat(String.Empty);
    }
    public bool SendHeartbeat(string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        url += "&Create=";
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        // Both steps are always sent in this order, their replies are ignored, and the method
        // always returns true.
        FetchWithRetry(url + "&exec=0");
        FetchWithRetry(url + "&exec=1");
        return true;
    }

    public string FetchStatus()
    {
        return FetchStatusFor(String.Empty);
    }
    public string FetchStatusFor(string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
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
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        url += "&exec=0";
        return FetchWithRetry(url);
    }

    public string RequestItem(int groupId)
    {
        return RequestItemWithTag(groupId, String.Empty);
    }
    public string RequestItemByName(string customerCode)
    {
        return RequestItemWithTag(-1, customerCode);
    }
    public string RequestItemWithTag(int groupId, string customerCode)
    {
        string url = recordUrl;
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        url += "&Create=";
        if (customerCode != String.Empty)
        {
            url += "&customer_code=" + EncodeValue(customerCode);
        }
        // Pass -1 to leave out the group, as RequestItemByName does.
        if (groupId > -1)
        {
            url += "&hiscore_group_id=" + groupId.ToString();
        }
        return FetchWithRetry(url);
    }

    public string BuildHandshake()
    {
        string url = AppendClientInfo(queryUrl);
        return FetchWithRetry(url);
    }
    /// <summary>
    /// This reads the gw values directly, not the Client fields, so it works before LoadConfig. The
    /// given url must not already hold a query, since "?" is appended.
    /// </summary>
    public string AppendClientInfo(string url)
    {
        url += "?mode=" + RankingBoard.Mode.ToString();
        url += "&course=" + RankingBoard.Course.ToString();
        url += "&reverse=" + RankingBoard.Reverse.ToString();
        url += "&cu=" + Suffix.Culture;
        return url;
    }
    public string BuildRecordUrl(int hiscoreId, int randomNum)
    {
        string url = AppendClientInfo(pageUrl);
        // A randomNum of zero or less is left out. This only builds the URL and fetches nothing.
        if (randomNum > 0)
        {
            url += "&random_num=" + randomNum.ToString();
        }
        url += "&hiscore_id=" + hiscoreId.ToString();
        return url;
    }
    public bool SubmitReport(int hiscoreId, string name, string mode)
    {
        string url = AppendClientInfo(reportUrl);
        url += "&hiscore_id=" + hiscoreId.ToString();
        url += "&name=" + EncodeValue(name);
        url += "&mode=" + EncodeValue(mode);
        if (AccountEmail != String.Empty)
        {
            url += "&name1=" + EncodeValue(AccountEmail);
        }
        if (DeviceToken != String.Empty)
        {
            url += "&car=" + EncodeValue(DeviceToken);
        }
        if (ClientSecret != String.Empty)
        {
            url += "&cycle=" + EncodeValue(ClientSecret);
        }
        // Only an exact reply of "1" counts as success, and a message is shown either way.
        if (FetchWithRetry(url) != "1")
        {
            MessageBox.Show(AppSettings.GetMessage(12, 2));
            return false;
        }
        MessageBox.Show(AppSettings.GetMessage(12, 1));
        return true;
    }
    public bool SubmitDetailedReport(int hiscoreId, int ers, int eas, int elr, int ela, int eld, int eob, int dop, int dwt, string name, string car, string cycle, string nit, string tea, string mode)
    {
        string url = AppendClientInfo(reportUrl);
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
        if (AccountEmail != String.Empty)
        {
            url += "&name1=" + EncodeValue(AccountEmail);
        }
        if (DeviceToken != String.Empty)
        {
            url += "&car=" + EncodeValue(DeviceToken);
        }
        if (ClientSecret != String.Empty)
        {
            url += "&cycle=" + EncodeValue(ClientSecret);
        }
        if (SessionId > 0)
        {
            url += "&hiscore_id=" + SessionId.ToString();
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
    /// The reply is split on backslashes, and its first part becomes the new Cursor, which the next
    /// call sends as max_num. For "A\B\C" the result is {"B","C"}, and a reply with no backslash
    /// gives an empty array.
    /// </summary>
    public string[] ReadPageList()
    {
        int i;
        string url = listUrl;
        string[] str = new string[0];

        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        if (Cursor > 0)
        {
            url += "&max_num=" + Cursor.ToString();
        }
        url += "&Create=";
        string[] parts = FetchWithRetry(url).Split('\\');
        Cursor = KeyMap.cms(parts[0]);
        if (parts.Length < 2)
        {
            return str;
        }

        str = new string[parts.Length - 1];
        for (i = 0; i < parts.Length - 1; i++)
        {
            str[i] = parts[i + 1];
        }
        return str;
    }

    public string BuildPageUrl(string customerCode, int maxNum)
    {
        return BuildPageUrlWithOffset(customerCode, maxNum, 0);
    }
    public string BuildPageUrlFor(int maxNum, int frontNum)
    {
        return BuildPageUrlWithOffset(String.Empty, maxNum, frontNum);
    }
    /// <summary>
    /// This returns the server reply, not the URL.
    /// </summary>
    public string BuildPageUrlWithOffset(string customerCode, int maxNum, int frontNum)
    {
        string url = listUrl;
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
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
    /// An empty values array sends an empty data field.
    /// </summary>
    public string BuildEncodedUrl(int maxNum, int hiscoreId, int[] values)
    {
        string str = String.Empty;
        if (values.Length != 0)
        {
            str = Convert.ToBase64String(KeyMap.ToBytes(values));
            str = EncodeValue(str);
        }
        return BuildEncodedUrlWithData(maxNum, hiscoreId, str);
    }
    public string BuildEncodedUrlWithData(int maxNum, int hiscoreId, string data)
    {
        string url = dataUrl;
        data = EncodeValue(data);
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&random_num=" + ModuleId.ToString();
        url += "&hiscore_id=" + hiscoreId.ToString();
        url += "&max_num=" + maxNum.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        url += "&Create=";
        url += "&data=" + data;
        return FetchWithRetry(url);
    }
    /// <summary>
    /// The previous SequenceNumber goes out as max_num, and the reply's leading field replaces it.
    /// A non-empty reply must contain a comma, or Substring throws.
    /// </summary>
    public bool LoadQueue()
    {
        string url;
        string str = String.Empty;
        url = dataUrl;
        url += "?mode=" + ClientMajor.ToString();
        url += "&course=" + ClientMinor.ToString();
        url += "&reverse=" + ClientBuild.ToString();
        url += "&random_num=" + ModuleId.ToString();
        url += "&hiscore_id=" + SessionId.ToString();
        url += "&max_num=" + SequenceNumber.ToString();

        url += "&Create=";
        str = FetchWithRetry(url);
        if (str == String.Empty)
        {
            return false;
        }

        int index = str.IndexOf(',');
        SequenceNumber = KeyMap.cms(str.Substring(0, index));
        str = str.Substring(index + 1);
        string[] data = str.Split('\\');
        // Empty items are skipped, and items are appended to the queue, so repeated calls build on
        // what is not yet dequeued.
        foreach (string item in data)
        {
            if (item.Length > 0)
            {
                queue.Add(item);
            }
        }
        return true;
    }
    /// <summary>
    /// Items are taken front first. A malformed item is still removed, and the method returns false
    /// for it.
    /// </summary>
    public bool DequeueItem(ref int x, ref int y, ref int[] z)
    {
        if (queue.Count < 1)
        {
            return false;
        }
        string str = queue[0];
        queue.RemoveAt(0);

        string[] parts = str.Split(',');
        if (parts.Length < 2)
        {
            return false;
        }

        x = KeyMap.cms(parts[0]);
        y = KeyMap.cms(parts[1]);
        // z is left unchanged when the third field is missing or empty. Otherwise it is
        // URL-decoded, then Base64-decoded, then passed to KeyMap.ToInts.
        if (parts.Length > 2 && parts[2].Length > 0)
        {
            byte[] bytes = Convert.FromBase64String(DecodeValue(parts[2]));
            z = KeyMap.ToInts(bytes);
        }
        return true;
    }

    /// <summary>
    /// The text is turned into UTF-8 bytes, then URL-encoded, so "a b" becomes "a+b" and "é"
    /// becomes "%c3%a9".
    /// </summary>
    private string EncodeValue(string text)
    {
        return System.Web.HttpUtility.UrlEncode(System.Text.Encoding.GetEncoding("utf-8").GetBytes(text));
    }
    private string DecodeValue(string text)
    {
        System.Text.Encoding en = System.Text.Encoding.GetEncoding("utf-8");
        return System.Web.HttpUtility.UrlDecode(en.GetBytes(text), en);
    }

    /// <summary>
    /// Each reply must be "length,payload". If the text before the first comma reads through
    /// KeyMap.cms as 5, then "5,hello" returns "hello", while a payload of any other length returns
    /// empty at once without retrying.
    /// </summary>
    public string FetchWithRetry(string url)
    {
        int i;
        string result = String.Empty;

        //5 time try
        for (i = 0; i < 5; i++)
        {
            result = FetchText(url);
            if (result == String.Empty)
            {
                // An empty reply, including any failed request, ends the loop early and is
                // returned without another try.
                break;
            }

            int a = result.IndexOf(',');
            // A reply with no comma, or one starting with a comma, counts as incomplete, so the
            // request is sent again.
            if (a > 0)
            {
                int length = KeyMap.cms(result.Substring(0, a));
                result = result.Substring(a + 1);
                if (length == result.Length)
                {
                    break;
                }

                //data error
                return String.Empty;
            }
        }
        // i reaches 5 only when all five replies lacked a usable length prefix.
        if (i == 5)
        {
            //error
            return String.Empty;
        }

        return result;
    }
    /// <summary>
    /// Any exception is swallowed and returns empty, so to callers a network failure looks the same
    /// as an empty body.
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
            Stream st = response.GetResponseStream();
            if (st != null)
            {
                data = new StreamReader(st, Encoding.GetEncoding("utf-8")).ReadToEnd();
                st.Close();
            }
            response.Close();
            // Surrounding whitespace is trimmed, which the length check in FetchWithRetry depends
            // on.
            data = data.Trim();
            text = data;
        }
        catch
        {
        }
        return text;
    }
}
