<%@ Page Language="C#" MasterPageFile="~/SitePublic.Master" AutoEventWireup="true" CodeBehind="ViewComplain.aspx.cs" Inherits="Elrorex.ViewComplain" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><asp:Label ID="LabTitle" runat="server" Text="客户投诉" /></h3>
    <table>
        <tr><td>客户</td><td><asp:Label ID="LabCustomerName" runat="server" /></td></tr>
        <tr><td>投诉人</td><td><asp:Label ID="LabComplainUserName" runat="server" /></td></tr>
        <tr><td>投诉日期</td><td><asp:Label ID="LabComplainDate" runat="server" /></td></tr>
        <tr><td>处理状态</td><td><asp:Label ID="LabState" runat="server" /></td></tr>
        <tr><td>处理人</td><td><asp:Label ID="LabDisposeUserName" runat="server" /></td></tr>
        <tr><td>处理日期</td><td><asp:Label ID="LabDisposeDate" runat="server" /></td></tr>
        <tr><td>投诉标题</td><td><asp:Label ID="LabComplainTitle" runat="server" /></td></tr>
        <tr><td>投诉内容</td><td><asp:Label ID="LabComplainContent" runat="server" /></td></tr>
    </table>
</asp:Content>
