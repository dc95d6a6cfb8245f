<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="ELROREX.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>登录 - <%= LocalSiteName %></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><%= LocalSiteName %></h1>
        <h4>用户登录</h4>
        <p>账号 <asp:TextBox ID="TxtUserID" runat="server" MaxLength="20" /></p>
        <p>密码 <asp:TextBox ID="TxtPassWord" runat="server" TextMode="Password" /></p>
        <p><label><input type="checkbox" id="CookieDays" runat="server" /> 七天内自动登录</label></p>
        <p><asp:Label ID="LabMsg" runat="server" /></p>
        <p><asp:Button ID="BT_Login" runat="server" Text="登录" OnClick="BT_Login_Click" /></p>
        <p><a href="<%= SitePoweredUrl %>"><%= LocalSiteFooter %></a></p>
    </form>
</body>
</html>
