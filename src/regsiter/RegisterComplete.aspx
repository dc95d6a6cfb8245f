<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RegisterComplete.aspx.cs" Inherits="ELROREX.regsiter.RegisterComplete" %>
<%@ Register Src="RHead.ascx" TagPrefix="uc" TagName="RHead" %>
<%@ Register Src="RFooter.ascx" TagPrefix="uc" TagName="RFooter" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>授权完成</title>
</head>
<body>
    <uc:RHead ID="RHead" runat="server" />
    <p>本系统已授权。<a href="../Login.aspx">登录系统</a></p>
    <uc:RFooter ID="RFooter" runat="server" />
</body>
</html>
