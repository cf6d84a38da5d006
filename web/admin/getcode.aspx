<%@ Page Language="C#" %>
<%@ Import Namespace="softmanager" %>
<script runat="server">
    //根据机器码、软件接口和订单号生成注册码，并记录日志
    protected string code = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        code = new regcode().getcode(Request.QueryString["machine"] ?? "", Request.QueryString["interface"] ?? "", Convert.ToInt64(Request.QueryString["order"] ?? "0"));
        reglog.writelog(code);
    }
</script>
<html>
<body>
    <p>注册码: <%= Server.HtmlEncode(code) %></p>
</body>
</html>
