<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="index.aspx.cs" Inherits="Elrorex.index" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 首页</h3>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <h4>我的账号</h4>
    <table>
        <tr><td>账号：</td><td><asp:Label ID="LabUserID" runat="server"></asp:Label></td></tr>
        <tr><td>姓名：</td><td><asp:Label ID="LabUserName" runat="server"></asp:Label></td></tr>
        <tr><td>最后修改：</td><td><asp:Label ID="LabEditDate" runat="server"></asp:Label></td></tr>
        <tr><td>账号类型：</td><td><asp:Label ID="LabAdminType" runat="server"></asp:Label></td></tr>
    </table>
    <h4>待办事项</h4>
    <table>
        <tr><td>待接收的转交客户：</td><td><asp:Label ID="LabCustomerApply" runat="server"></asp:Label></td></tr>
    </table>
    <asp:Panel ID="PalDelay" runat="server">
        <table>
            <tr><td>待签核的延期申请：</td><td><asp:Label ID="LabCustomerDelay" runat="server"></asp:Label></td></tr>
        </table>
    </asp:Panel>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
