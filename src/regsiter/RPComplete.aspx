<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RPComplete.aspx.cs" Inherits="ELROREX.regsiter.RPComplete" %>
<%@ Register Src="RHead.ascx" TagPrefix="uc" TagName="RHead" %>
<%@ Register Src="RFooter.ascx" TagPrefix="uc" TagName="RFooter" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>重设密码完成</title>
</head>
<body>
    <uc:RHead ID="RHead" runat="server" />
    <p>重设密码成功，请使用新密码<a href="../Login.aspx">登录系统</a>。</p>
    <uc:RFooter ID="RFooter" runat="server" />
</body>
</html>
