/*
 * Backs a software-registration site: it reads a SQL Server connection string, checks and adds
 * administrator accounts, keeps software records, builds registration codes from machine codes and
 * logs them. Every database method gets an unopened connection from smbase.dbconn, opens it inside
 * a using block and binds values as parameters. Administrator passwords are stored as "salt$hash"
 * from smbase.topass, and manageryanzhen also accepts plain MD5 hex values. mumu supplies MD5/SHA1
 * hex digests, DES hex encoding and HTTP POST helpers, which regcode and PoststrToUrlDes build on.
 * A soft instance holds one record in its fields after a successful softget.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Xml;
using System.Web.UI;
using Microsoft.Win32;
using System.Text.RegularExpressions;//用到了正则表达式
using System.IO;
using System.Data;
using System.Security.Cryptography;
using System.Net;

namespace softmanager
{
    /// <summary>
    /// Holds no state; only an empty constructor is defined.
    /// </summary>
    public class softusers
    {
        public softusers()
        {
        }



    }
    //数据库连接和md5，字符检查
    public class smbase
    {
        /// <summary>
        // 连接到数据库。
        /// </summary>
        /// <returns></returns>
        public static SqlConnection dbconn()
        {
            XmlDocument xdom = new XmlDocument();
            // MapPath resolves the relative path against the directory of the current request, so
            // which config file is loaded depends on the calling page, and a call outside a web
            // request has no HttpContext.Current to use.
            xdom.Load(HttpContext.Current.Server.MapPath("../config/ConnectionStrings.config"));
            // The XPath takes the connectionString attribute of the first add element; if there is
            // none, xnd is null and reading Value throws.
            XmlNode xnd = xdom.SelectSingleNode("connectionStrings/add/@connectionString");
            String strconn = xnd.Value;
            // The connection is returned closed; each caller must Open it and dispose of it, as
            // the using blocks below do.
            SqlConnection conn = new SqlConnection(strconn);
            return conn;
        }
        /// <summary>
        /// 将字符转换成MD5
        /// </summary>
        /// <param name="str">要转换的字符</param>
        /// <returns></returns>
        public static string tomd5(string str)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Bytes come from the system default code page, so non-ASCII input hashes differently
            // on machines with different code pages. BitConverter writes uppercase pairs such as
            // "0A-1F"; removing the dashes leaves 32 uppercase hex characters, which
            // manageryanzhen compares case-sensitively.
            string hashed = BitConverter.ToString(
            md5.ComputeHash(System.Text.Encoding.Default.GetBytes(str))
                ).Replace("-", "");

            return hashed;
        }
        /// <summary>
        /// 将密码加随机盐后用PBKDF2(SHA256)转换，返回"盐$散列"
        /// </summary>
        /// <param name="pass">密码</param>
        /// <param name="saltandhash">已存的"盐$散列"，取其中的盐；为null时用新的随机盐</param>
        /// <returns></returns>
        public static string topass(string pass, string saltandhash)
        {
            // With a null saltandhash the constructor draws a new random 16-byte salt; otherwise
            // the text before the first '$' is Base64-decoded and reused, so the same password and
            // stored value reproduce the same hash. A salt that is not valid Base64 throws
            // FormatException.
            Rfc2898DeriveBytes kdf = saltandhash == null ? new Rfc2898DeriveBytes(pass, 16, 100000, HashAlgorithmName.SHA256)
                : new Rfc2898DeriveBytes(pass, Convert.FromBase64String(saltandhash.Split('$')[0]), 100000, HashAlgorithmName.SHA256);
            // A 16-byte salt gives 24 Base64 characters and the 32-byte hash gives 44, so the
            // result is always 69 characters such as "xxxx...==$yyyy...=", which the password
            // column must be able to hold.
            return Convert.ToBase64String(kdf.Salt) + "$" + Convert.ToBase64String(kdf.GetBytes(32));
        }
        /// <summary>
        /// 检查字符串合法性
        /// </summary>
        /// <param name="yanstr">要检查的语句字符串</param>
        /// <returns></returns>
        public static bool fei(string yanstr)
        {
            //上次修改时间:2010-10-19
            //fei(yanstr)返回true或者false
            //true为yanstr字符不合法，false为yanstr字符合法。
            //屏蔽下面列出的所有符号
            bool yanzheng = false;
            // An empty string skips the scan and returns false; a null string passes this test and
            // then throws on Length.
            if (yanstr != "")
            {
                for (int i = 0; i < yanstr.Length; i++)
                {
                    // The blocked set has 16 characters; the first match returns true at once, so
                    // "abc=1" is rejected at '=', while "a-b" passes because '-' is not in this
                    // set, unlike the set in mumu.cheakstr.
                    for (int n = 0; n < ";,\\'\"#!=*&()+|<>".Length; n++)
                    {
                        if (yanstr[i] == ";,\\'\"#!=*&()+|<>"[n])
                        {
                            return (true);
                        }
                    }
                }
            }
            return (yanzheng);
        }
    }
    //admin的方法和属性
    public class manager
    {
        /// <summary>
        /// 管理员登入验证程序。
        /// </summary>
        /// <param name="managername">管理员名称</param>
        /// <param name="managerpass">管理员密码</param>
        /// <returns></returns>
        public static bool manageryanzhen(string managername, string managerpass)
        {
            // Stays false when no row has this name, so an unknown name and a wrong password give
            // the same result.
            bool ok = false;
            using (SqlConnection conn = smbase.dbconn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("", conn);
                cmd.CommandText = "select managerpassword from manager where managername=@managername";
                // A null name is bound as DBNull rather than failing at the call.
                cmd.Parameters.AddWithValue("@managername", (object)managername ?? DBNull.Value);
                SqlDataReader dr = cmd.ExecuteReader();
                // Every row with this name is checked; if duplicate names exist, matching any one
                // of their passwords is enough.
                while (dr.Read())
                {
                    //早先存入的密码是不加盐的MD5
                    string stored = Convert.ToString(dr[0]);
                    // A stored value containing '$' is rehashed with its own salt through topass;
                    // anything else is compared with the MD5 hex of the input. Both comparisons
                    // are exact string equality, so an MD5 value stored in lowercase never
                    // matches.
                    if (stored == (stored.Contains("$") ? smbase.topass(managerpass, stored) : smbase.tomd5(managerpass)))
                        ok = true;
                }
                conn.Close();
            }
            return ok;

        }
        /// <summary>
        /// 增加管理员
        /// </summary>
        /// <param name="managername"></param>
        /// <param name="managerpass"></param>
        /// <returns></returns>
        public static bool manageradd(string managername, string managerpass)
        {
            bool ok = true;
            // Only empty strings are rejected here; a null password reaches topass, where deriving
            // the hash from null throws.
            if (managername == "" || managerpass == "")
            {
                ok = false;
                return ok;
            }

            //执行增加语句
            using (SqlConnection conn = smbase.dbconn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("", conn);
                cmd.CommandText = "insert into manager (managername,managerpassword,addtime) values(@managername,@managerpassword,@addtime)";
                cmd.Parameters.AddWithValue("@managername", (object)managername ?? DBNull.Value);
                // A new random salt is drawn for every account, so two administrators with the
                // same password get different stored values.
                cmd.Parameters.AddWithValue("@managerpassword", smbase.topass(managerpass, null));
                // The time is sent as text in the current culture's format, and the database
                // converts it to its column type.
                cmd.Parameters.AddWithValue("@addtime", System.DateTime.Now.ToString());
                cmd.ExecuteNonQuery();

                conn.Close();
            }
            // True means only that no exception occurred; the affected-row count from
            // ExecuteNonQuery is not checked.
            return ok;
        }
    }
    /// <summary>
    /// 获取升级消息的类
    /// </summary>
    public class receivemsg
    {
        /// <summary>
        /// 标识：0 没有升级包，为最新版本 1 有补丁包 2 有完整新版本
        /// </summary>
        public string softver = "0";
        /// <summary>
        /// 新版本的下载网址
        /// </summary>
        public string downurl = "";
        /// <summary>
        /// 是否成功 0 不成功 1 成功
        /// </summary>
        public string succ = "0";
        /// <summary>
        /// 返回的数据
        /// </summary>
        public string code = "";
    }
    /// <summary>
    /// 字符转换方法
    /// </summary>
    public class mumu
    {
        /// <summary>
        /// 将字符串转换成MD5
        /// </summary>
        /// <param name="yuanstr">要转换的字符</param>
        /// <returns></returns>
        public static string Tomd5(string yuanstr)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Uses the same default-code-page bytes as smbase.tomd5 and gives the same
            // 32-character result; ToUpper has no effect because BitConverter already writes
            // uppercase.
            byte[] sjmsg = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(yuanstr));
            string ok = BitConverter.ToString(sjmsg).Replace("-", "").ToUpper();
            return (ok);
        }

        /// <summary>
        /// 将字符串转换成SHA1
        /// </summary>
        /// <param name="yuanstr">要转换的字符</param>
        /// <returns></returns>
        public static string Tosha1(string yuanstr)
        {
            SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // SHA1 gives 20 bytes, so the result is always 40 uppercase hex characters; regcode
            // relies on that length when it takes 20 characters out of it.
            byte[] sjmsg = sha1.ComputeHash(System.Text.Encoding.Default.GetBytes(yuanstr));
            string ok = BitConverter.ToString(sjmsg).Replace("-", "").ToUpper();
            return (ok);
        }

        /// <summary>
        /// post数据提交。详细见原版书。
        /// </summary>
        /// <param name="url">post提交网址</param>
        /// <param name="data">提交的字符</param>
        /// <returns></returns>
        public string PostXmlToUrl(string url, string data)
        {
            //创建请求
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            //设置请求方式
            request.Method = "POST";
            // Getting the request stream opens the connection; any network failure here or at
            // GetResponse is thrown to the caller, unlike in PoststrToUrlDes.
            Stream sr = request.GetRequestStream();
            StreamWriter sw = new StreamWriter(sr, System.Text.Encoding.UTF8); //如果需要POST数据       
            sw.Write(data);
            // Closing the writer also closes the request stream, which must happen before
            // GetResponse so the body is complete.
            sw.Close();

            //获取响应 
            sr = request.GetResponse().GetResponseStream();
            StreamReader sRead = new StreamReader(sr, System.Text.Encoding.UTF8);
            string ret = sRead.ReadToEnd(); //ret为返回的数据
            sRead.Close();
            return ret;

        }
        /// <summary>
        /// post提交数据，返回的字符是解密以后的。
        /// </summary>
        /// <param name="url">post提交网址</param>
        /// <param name="data">提交的字符</param>
        /// <returns></returns>
        public string PoststrToUrlDes(string url, string data)
        {
            // After Encode the body holds only uppercase hex digits, which the Write call below
            // relies on.
            data = Encode(data);//将提交的数据加密

            //创建请求
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            //设置请求方式
            request.Method = "POST";
            Stream sr;
            try
            {
                sr = request.GetRequestStream();
            }
            catch
            {
                // The literal "error" is returned instead of throwing, so callers must tell it
                // apart from a decrypted reply.
                return ("error");//请求连接失败
            }

            StreamWriter sw = new StreamWriter(sr, System.Text.Encoding.UTF8); //如果需要POST数据       
            // This call binds to the Write(format, arg) overload, so data is treated as a format
            // string; since it holds only hex digits and no braces, it is written unchanged.
            sw.Write(data, System.Text.Encoding.UTF8);
            sw.Close();

            //获取响应             
            try
            {
                sr = request.GetResponse().GetResponseStream();
            }
            catch
            {
                return ("error");
            }

            StreamReader sRead = new StreamReader(sr, System.Text.Encoding.UTF8);
            string ret = sRead.ReadToEnd(); //ret为返回的数据     
            sRead.Close();
            try
            {
                // Keeps only the text before the first blank line (CRLF CRLF). When there is none,
                // IndexOf gives -1, Substring throws, and the catch leaves the whole reply in ret.
                ret = ret.Substring(0, ret.IndexOf("\r\n\r\n"));
            }
            catch
            {

            }
            // Decode is outside any try, so a reply that is not hex or does not decrypt with the
            // key throws to the caller.
            ret = Decode(ret);//返回的字符数据需要解密出来
            return ret;
        }

        /// <summary>
        /// 加密函数
        /// 加密算法为DES
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string Encode(string str)
        {
            // Uses the class's fixed default key, so Decode(string) with its own default reverses
            // this output.
            return Encode(str, "CHANGEME");//调用其它方法。
        }

        /// <summary>
        /// 加密函数
        /// 加密算法为DES
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <param name="key">密匙</param>
        /// <returns>加密后的字符串</returns>
        public string Encode(string str, string key)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // The key must have at least 8 characters or Substring throws; only its first 8 ASCII
            // bytes are used, and the same bytes serve as the IV, so a given text and key always
            // produce the same hex.
            des.Key = System.Text.Encoding.ASCII.GetBytes(key.Substring(0, 8));
            des.IV = System.Text.Encoding.ASCII.GetBytes(key.Substring(0, 8));
            byte[] buffer = System.Text.Encoding.GetEncoding("utf-8").GetBytes(str);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // The provider's defaults are CBC mode with PKCS7 padding, so output is a whole number
            // of 8-byte blocks: 5 UTF-8 bytes become 8 bytes (16 hex characters), and 8 bytes
            // become 16 bytes (32 hex characters).
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(buffer, 0, buffer.Length);
            // FlushFinalBlock writes the last padded block; reading ms before it would miss that
            // block.
            cs.FlushFinalBlock();
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, which is the layout Decode parses
                // back in pairs.
                ret.AppendFormat("{0:X2}", b);
            }
            ms.Close();
            return ret.ToString();
        }

        /// <summary>
        /// 解密函数 
        /// 解密算法：DES
        /// </summary>
        /// <param name="str">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public string Decode(string str)
        {
            return Decode(str, "CHANGEME");//调用了其它方法。
        }

        /// <summary>
        /// 解密函数 
        /// 解密算法：DES
        /// </summary>
        /// <param name="str">要解密的字符串</param>
        /// <param name="key">密匙</param>
        /// <returns>解密后的字符串</returns>
        public string Decode(string str, string key)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = System.Text.Encoding.ASCII.GetBytes(key.Substring(0, 8));
            des.IV = System.Text.Encoding.ASCII.GetBytes(key.Substring(0, 8));
            // The hex text is read two characters at a time; with an odd length the last character
            // is ignored, so "0A1" yields the single byte 10, and a non-hex pair throws
            // FormatException.
            byte[] buffer = new byte[str.Length / 2];
            for (int x = 0; x < str.Length / 2; x++)
            {
                int i = (Convert.ToInt32(str.Substring(x * 2, 2), 16));
                buffer[x] = (byte)i;
            }
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(buffer, 0, buffer.Length);
            // Removing the padding here throws CryptographicException when the data is not a whole
            // number of 8-byte blocks or the padding is not valid, as happens with a different
            // key.
            cs.FlushFinalBlock();
            ms.Close();
            // MemoryStream.ToArray still returns the contents after Close, so reading it after the
            // stream is closed works.
            return System.Text.Encoding.GetEncoding("utf-8").GetString(ms.ToArray());
        }

        /// <summary>
        /// 检查是否含有非法字符
        /// </summary>
        /// <param name="str">运行检查的字符串</param>
        /// <returns></returns>
        public bool cheakstr(string str)
        {
            // A null string throws on Length; an empty string returns false.
            bool key = false;
            for (int i = 0; i < str.Length; i++)
            {
                // The loop bound and the indexed string are written differently, one as a regular
                // literal and one as a verbatim literal, but both hold the same 22 characters.
                // This set includes '-', '%', '.', '/' and brackets but not '<' or '>', so "a.b"
                // is rejected while "<b>" passes.
                for (int j = 0; j < "!#%&*()-+=[]{}/\\'\",.;|".Length; j++)
                {
                    if (str[i] == @"!#%&*()-+=[]{}/\'"",.;|"[j])
                    {
                        key = true;
                        return (key);
                    }
                }

            }

            return (key);
        }
    }
    /// <summary>
    /// 软件
    /// </summary>
    public class soft
    {
        /// <summary>
        /// These fields keep their defaults (addtime is DateTime.MinValue) until softget finds a
        /// row, and each later successful softget overwrites them.
        /// </summary>
        public int id = 0;
        public string softname = "";
        public float softver = 0f;
        public float price = 0f;
        public string regaddess = "";
        public string downaddess = "";
        public System.DateTime addtime;
        /// <summary>
        /// 增加软件信息
        /// </summary>
        /// <param name="softname">软件名称</param>
        /// <param name="softver">软件最新版本号</param>
        /// <param name="price">软件更新价格</param>
        /// <param name="regaddess">注册地址</param>
        /// <param name="downaddess">更新包下载地址</param>
        public bool softadd(string softname, float softver, float price, string regaddess, string downaddess)
        {
            bool ok = false;
            // The name travels as @key; softexecute adds @addtime from the current time, so
            // callers cannot set it.
            if (softexecute("insert into soft (softname,softver,price,regaddess,downaddess,addtime) values(@key,@softver,@price,@regaddess,@downaddess,@addtime)", softname, softver, price, regaddess, downaddess) > 0)
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 根据软件名称，修改软件信息
        /// </summary>
        /// <param name="softname">软件名称</param>
        /// <param name="softver">软件最新版本号</param>
        /// <param name="price">软件更新价格</param>
        /// <param name="regaddess">注册地址</param>
        /// <param name="downaddess">更新包下载地址</param>
        public bool softupdate(string softname, float softver, float price, string regaddess, string downaddess)
        {
            bool ok = false;
            // Every row with this name is updated and true means at least one changed; addtime is
            // left as it was.
            if (softexecute("update soft set softver=@softver,price=@price,regaddess=@regaddess,downaddess=@downaddess where softname=@key", softname, softver, price, regaddess, downaddess) > 0)
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 根据软件编号，修改软件信息
        /// </summary>
        /// <param name="id">软件编号</param>
        /// <param name="softver">软件最新版本号</param>
        /// <param name="price">软件更新价格</param>
        /// <param name="regaddess">注册地址</param>
        /// <param name="downaddess">更新包下载地址</param>
        public bool softupdate(int id, float softver, float price, string regaddess, string downaddess)
        {
            bool ok = false;
            // The same update keyed by the integer id, which is boxed into the shared @key
            // parameter.
            if (softexecute("update soft set softver=@softver,price=@price,regaddess=@regaddess,downaddess=@downaddess where id=@key", id, softver, price, regaddess, downaddess) > 0)
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 根据软件名称，删除软件
        /// </summary>
        /// <param name="softname">软件名称</param>
        /// <returns></returns>
        public bool softdel(string softname)
        {
            bool ok = false;
            // The zero and null arguments only fill softexecute's parameter list; the delete text
            // uses @key alone.
            if (softexecute("delete from soft where softname=@key", softname, 0f, 0f, null, null) > 0)
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 根据软件编号,删除软件
        /// </summary>
        /// <param name="id">软件编号</param>
        /// <returns></returns>
        public bool softdel(int id)
        {
            bool ok = false;
            if (softexecute("delete from soft where id=@key", id, 0f, 0f, null, null) > 0)
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 根据软件名称获取软件
        /// </summary>
        /// <param name="softname">要获取信息的软件名称</param>
        /// <returns></returns>
        public bool softget(string softname)
        {
            bool ok = false;
            // When no row matches, false is returned and the fields keep their previous values.
            if (softread("select * from soft where softname=@key", softname))
                ok = true;
            return (ok);
        }

        /// <summary>
        /// 根据软件编号，获取软件
        /// </summary>
        /// <param name="id">软件编号</param>
        /// <returns></returns>
        public bool softget(int id)
        {
            bool ok = false;
            if (softread("select * from soft where id=@key", id))
                ok = true;
            return (ok);
        }
        /// <summary>
        /// 执行软件表的增加、修改或删除语句，@key为软件名称或编号
        /// </summary>
        /// <returns>受影响的行数</returns>
        private int softexecute(string sql, object key, float softver, float price, string regaddess, string downaddess)
        {
            // The SQL text must name its key @key; all six parameters are bound on every call
            // whether or not the text refers to them.
            using (SqlConnection conn = smbase.dbconn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@key", key ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@softver", softver);
                cmd.Parameters.AddWithValue("@price", price);
                cmd.Parameters.AddWithValue("@regaddess", (object)regaddess ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@downaddess", (object)downaddess ?? DBNull.Value);
                // Sent as current-culture text, like the time in manageradd.
                cmd.Parameters.AddWithValue("@addtime", System.DateTime.Now.ToString());
                // The affected-row count is what softadd, softupdate and softdel test for being
                // above zero.
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 读取一条软件记录到本对象的字段，@key为软件名称或编号
        /// </summary>
        /// <returns>找到时为true</returns>
        private bool softread(string sql, object key)
        {
            bool ok = false;
            using (SqlConnection conn = smbase.dbconn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@key", key ?? DBNull.Value);
                SqlDataReader dr = cmd.ExecuteReader();
                // Only the first matching row is read. Fields are assigned one at a time, so a
                // missing column or a NULL in a number or date column throws partway and leaves
                // the object partly updated, while a NULL in a text column becomes an empty
                // string.
                if (dr.Read())
                {
                    id = Convert.ToInt32(dr["id"]);
                    softname = Convert.ToString(dr["softname"]);
                    softver = Convert.ToSingle(dr["softver"]);
                    price = Convert.ToSingle(dr["price"]);
                    regaddess = Convert.ToString(dr["regaddess"]);
                    downaddess = Convert.ToString(dr["downaddess"]);
                    addtime = Convert.ToDateTime(dr["addtime"]);
                    ok = true;
                }
            }
            return ok;
        }
    }
    /// <summary>
    /// 注册码验证，生成注册码
    /// </summary>
    public class regcode
    {
        /// <summary>
        /// An unknown interface name returns a text built from the inputs instead of a code, so
        /// callers cannot rely on getting the grouped 24-character format.
        /// </summary>
        public string getcode(string machine, string softinterface, long dindan)
        {
            //根据不同的软件接口，生成不同的注册码
            if (softinterface == "oldmutoudic536")
            {
                return (getcode_oldmutoudic(machine));
            }
            else if (softinterface == "mutoudic600")
            {
                return (getcode_mutoudic60(machine, dindan));
            }
            return ("null标识" + machine + softinterface + "订单" + dindan.ToString());
        }

        /// <summary>
        /// 生成软件使用授权代码:mutoudic600
        /// </summary>
        /// <param name="serialNo">机器码</param>
        /// <param name="dindan">订单号</param>
        /// <returns></returns>
        private string getcode_mutoudic60(string serialNo, long dindan)
        {
            //串性号
            if (serialNo.Length < 18) { return ("机器码不正确"); }
            // Machine codes shorter than 18 characters have already returned an error text, and a
            // null one throws on Length.
            string jqm = mumu.Tosha1(serialNo);//获取机器码的sha1码
            //*********************第一步********************
            //抽取sha1中偶数位的字符 。存储在jqma中
            string jqma = "";
            // Even positions 0, 2, ..., 38 of the 40-character digest give exactly 20 characters.
            for (int i = 0; i < jqm.Length; i++)
            {
                if (i % 2 == 0)
                { jqma = jqma + jqm[i]; }
            }
            //*********************第一步********************
            //*********************第二步********************

            string jinyan = mumu.Tosha1("SALT_PLACEHOLDER" + dindan.ToString());
            // The digest is of a fixed prefix plus the order number in decimal, so the same
            // machine code gives different registration codes for different orders; odd positions
            // 1, 3, ..., 39 give 20 characters.
            string jinyana = "";
            for (int i = 0; i < jinyan.Length; i++)
            {
                if (i % 2 == 1)
                { jinyana = jinyana + jinyan[i]; }
            }
            //*********************第二步********************
            //*********************第三步********************
            int[] biaoyi = new int[20];
            for (int i = 0; i < 20; i++)
            {
                // Adding two chars adds their character codes as ints; uppercase hex digits have
                // codes 48-57 and 65-70, so sums fall between 96 and 140 and the remainder picks a
                // table index from 0 to 35. For example '0' (48) plus 'A' (65) is 113, and 113 %
                // 36 is 5.
                biaoyi[i] = jinyana[i] + jqma[i];
                biaoyi[i] = biaoyi[i] % 36;
            }
            //分别对应字符表中的字符，组合成一个字符串
            string string20 = "";
            for (int i = 0; i < 20; i++)
            {
                // A dash is inserted before positions 4, 8, 12 and 16, giving five groups of four,
                // 24 characters in all.
                if (i > 0 && i % 4 == 0) { string20 = string20 + "-"; }
                // The table has 36 characters, so every remainder from the step above is a valid
                // index.
                string20 = string20 + "VW9XHR5J3CBAS4UYZ1I6TP7OF2MNKGLE8D0Q"[biaoyi[i]];
            }
            //*********************第三步********************
            return (string20);
        }





        /// <summary>
        /// 生成软件使用授权代码:oldmutoudic536
        /// </summary>
        /// <param name="serialNo">机器码</param>
        /// <returns></returns>
        private string getcode_oldmutoudic(string serialNo)
        {
            //串性号
            if (serialNo.Length < 18) { return ("机器码不正确"); }
            System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[] sjmsg = sha1.ComputeHash(System.Text.Encoding.Default.GetBytes(serialNo));
            // This is the same default-code-page, uppercase SHA1 hex that mumu.Tosha1 returns.
            string serialNo2 = BitConverter.ToString(sjmsg).Replace("-", "").ToUpper();

            //*********************第一步********************
            //抽取SHA1中偶数位的字符 。存储在serialNo3中
            string serialNo3 = "";
            for (int i = 0; i < serialNo2.Length; i++)
            {
                if (i % 2 == 0)
                { serialNo3 = serialNo3 + serialNo2[i]; }
            }
            //*********************第一步********************

            //*********************第二步********************
            string jinyanzm = "2ACA7B6C62F62101DD5017869C9834262BB43D34";
            // The odd positions of the fixed 40-character string give 20 characters; because
            // nothing here depends on an order number, a given machine code always gets the same
            // code under this interface.
            string jinyanzm1 = "";
            for (int i = 0; i < jinyanzm.Length; i++)
            {
                if (i % 2 == 1)
                { jinyanzm1 = jinyanzm1 + jinyanzm[i]; }
            }
            //*********************第二步********************

            //*********************第三步********************
            int[] biaoyi = new int[20];
            for (int i = 0; i < 20; i++)
            {
                // Mixed in the same way as in getcode_mutoudic60, so both interfaces produce codes
                // in the same grouped format.
                biaoyi[i] = jinyanzm1[i] + serialNo3[i];
                biaoyi[i] = biaoyi[i] % 36;
            }
            //分别对应字符表中的字符，组合成一个字符串
            string string20 = "";
            for (int i = 0; i < 20; i++)
            {
                if (i > 0 && i % 4 == 0) { string20 = string20 + "-"; }
                string20 = string20 + "VW9XHR5J3CBAS4UYZ1I6TP7OF2MNKGLE8D0Q"[biaoyi[i]];
            }
            //*********************第三步********************
            return (string20);
        }
    }
    /// <summary>
    /// 注册码生成日志记录
    /// </summary>
    public class reglog
    {
        /// <summary>
        /// 系统生成注册码时记录日志
        /// </summary>
        public static void writelog(string logstr)
        {
            // Writes one row per call with the current time as current-culture text; a null
            // message is stored as DBNull, and database errors reach the caller.
            using (SqlConnection conn = smbase.dbconn())
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("", conn);
                cmd.CommandText = "insert into reglog (addtime,information) values (@addtime,@information)";
                cmd.Parameters.AddWithValue("@addtime", System.DateTime.Now.ToString());
                cmd.Parameters.AddWithValue("@information", (object)logstr ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                conn.Close();
            }

        }
    }
}
