<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ViewNotice.aspx.cs" Inherits="Elrorex.ViewNotice" MasterPageFile="~/SitePublic.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><asp:Label ID="LabTitle" runat="server"></asp:Label></h3>
    <div>日期：<asp:Label ID="LabDate" runat="server"></asp:Label> &nbsp; 浏览次数：<asp:Label ID="LabHits" runat="server"></asp:Label></div>
    <hr />
    <div><asp:Label ID="LabContent" runat="server"></asp:Label></div>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
