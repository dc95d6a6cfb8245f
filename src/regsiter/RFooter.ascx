<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="RFooter.ascx.cs" Inherits="ELROREX.regsiter.RFooter" %>
<hr />
<p><a href="../Login.aspx">返回登录</a></p>
