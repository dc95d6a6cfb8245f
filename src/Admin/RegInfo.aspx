<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RegInfo.aspx.cs" Inherits="Elrorex.RegInfo" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 注册信息<asp:Label ID="LabVersion" runat="server"></asp:Label></h3>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <table>
        <tr><td>客户名称：</td><td><asp:Label ID="LabCustName" runat="server"></asp:Label></td></tr>
        <tr><td>域名：</td><td><asp:Label ID="LabDomainName" runat="server"></asp:Label></td></tr>
        <tr><td>MAC：</td><td><asp:Label ID="LabMAC" runat="server"></asp:Label></td></tr>
        <tr><td>IP：</td><td><asp:Label ID="LabIPName" runat="server"></asp:Label></td></tr>
        <tr><td>硬件码：</td><td><asp:Label ID="LabHID" runat="server"></asp:Label></td></tr>
        <tr><td>注册码：</td><td><asp:Label ID="LabMACCode" runat="server"></asp:Label></td></tr>
        <tr><td>注册时间：</td><td><asp:Label ID="LabAddTime" runat="server"></asp:Label></td></tr>
        <tr><td>到期时间：</td><td><asp:Label ID="LabEndTime" runat="server"></asp:Label></td></tr>
        <tr><td>联系人：</td><td><asp:Label ID="LabContacts" runat="server"></asp:Label></td></tr>
        <tr><td>QQ：</td><td><asp:Label ID="LabQQ" runat="server"></asp:Label></td></tr>
        <tr><td>电话：</td><td><asp:Label ID="LabTelePhone" runat="server"></asp:Label></td></tr>
        <tr><td>Email：</td><td><asp:Label ID="LabEmail" runat="server"></asp:Label></td></tr>
    </table>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
