<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="RHead.ascx.cs" Inherits="ELROREX.regsiter.RHead" %>
<h1>客户管理系统</h1>
<hr />
