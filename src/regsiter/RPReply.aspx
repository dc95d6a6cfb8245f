<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RPReply.aspx.cs" Inherits="ELROREX.regsiter.RPReply" %>
<%@ Register Src="RHead.ascx" TagPrefix="uc" TagName="RHead" %>
<%@ Register Src="RFooter.ascx" TagPrefix="uc" TagName="RFooter" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>重设密码</title>
</head>
<body>
    <form id="from1" runat="server">
        <uc:RHead ID="RHead" runat="server" />
        <h4>重设密码</h4>
        <asp:Panel ID="PanelQuestion" runat="server">
            <table>
                <tr><td>账号</td><td><asp:TextBox ID="TxtUserID" runat="server" ReadOnly="true" /></td></tr>
                <tr><td>问题</td><td><asp:Label ID="litOldQuestion" runat="server" /></td></tr>
                <tr><td>答案</td><td><asp:TextBox ID="txtOldAnswer" runat="server" MaxLength="50" />
                    <asp:RequiredFieldValidator ID="rfvt_pass" runat="server" ControlToValidate="txtOldAnswer" Display="Dynamic" ErrorMessage="请输入答案" /></td></tr>
            </table>
            <p><asp:Button ID="btnSubmit" runat="server" Text="下一步" OnClick="btnSubmit_Click" /></p>
        </asp:Panel>
        <asp:Panel ID="PanelUpdatePass" runat="server" Visible="false">
            <table>
                <tr><td>新密码</td><td><asp:TextBox ID="txtt_pass" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtt_pass" Display="Dynamic" ErrorMessage="请输入新密码" /></td></tr>
                <tr><td>确认密码</td><td><asp:TextBox ID="txtt_pass2" runat="server" TextMode="Password" />
                    <asp:CompareValidator ID="cbpass" runat="server" ControlToValidate="txtt_pass2" ControlToCompare="txtt_pass" Display="Dynamic" ErrorMessage="两次输入的密码不一致" /></td></tr>
            </table>
            <p><asp:Button ID="btnUpdate" runat="server" Text="重设密码" OnClick="btnUpdate_Click" /></p>
        </asp:Panel>
        <uc:RFooter ID="RFooter" runat="server" />
    </form>
</body>
</html>
