<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Register.aspx.cs" Inherits="ELROREX.regsiter.Register" %>
<%@ Register Src="RHead.ascx" TagPrefix="uc" TagName="RHead" %>
<%@ Register Src="RFooter.ascx" TagPrefix="uc" TagName="RFooter" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>申请授权</title>
</head>
<body>
    <form id="from1" runat="server">
        <uc:RHead ID="RHead" runat="server" />
        <h4>申请授权</h4>
        <table>
            <tr><td>公司名称</td><td><asp:TextBox ID="TxtCustName" runat="server" MaxLength="100" />
                <asp:RequiredFieldValidator ID="rfvCustName" runat="server" ControlToValidate="TxtCustName" Display="Dynamic" ErrorMessage="请输入公司名称" /></td></tr>
            <tr><td>联系人</td><td><asp:TextBox ID="TxtContacts" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvTxtContacts" runat="server" ControlToValidate="TxtContacts" Display="Dynamic" ErrorMessage="请输入联系人" /></td></tr>
            <tr><td>QQ</td><td><asp:TextBox ID="TxtQQ" runat="server" MaxLength="20" />
                <asp:RequiredFieldValidator ID="rfvQQ" runat="server" ControlToValidate="TxtQQ" Display="Dynamic" ErrorMessage="请输入QQ" /></td></tr>
            <tr><td>电话</td><td><asp:TextBox ID="TxtTelePhone" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvTxtTelePhone" runat="server" ControlToValidate="TxtTelePhone" Display="Dynamic" ErrorMessage="请输入电话" /></td></tr>
            <tr><td>邮箱</td><td><asp:TextBox ID="TxtEmail" runat="server" MaxLength="100" />
                <asp:RequiredFieldValidator ID="rfvTxtEmail" runat="server" ControlToValidate="TxtEmail" Display="Dynamic" ErrorMessage="请输入邮箱" /></td></tr>
        </table>
        <h4>系统管理员</h4>
        <table>
            <tr><td>用户名</td><td><asp:TextBox ID="txtt_user" runat="server" MaxLength="20" />
                <asp:RequiredFieldValidator ID="rfvt_user" runat="server" ControlToValidate="txtt_user" Display="Dynamic" ErrorMessage="请输入用户名" />
                <asp:RegularExpressionValidator ID="revtxtu_user" runat="server" ControlToValidate="txtt_user" Display="Dynamic" ValidationExpression="[A-Za-z0-9_]{1,20}" ErrorMessage="用户名只能是1-20位字母、数字或下划线" /></td></tr>
            <tr><td>密码</td><td><asp:TextBox ID="txtt_pass" runat="server" TextMode="Password" MaxLength="100" />
                <asp:RequiredFieldValidator ID="rfvt_pass" runat="server" ControlToValidate="txtt_pass" Display="Dynamic" ErrorMessage="请输入密码" /></td></tr>
            <tr><td>确认密码</td><td><asp:TextBox ID="txtt_pass2" runat="server" TextMode="Password" MaxLength="100" />
                <asp:CompareValidator ID="cbpass" runat="server" ControlToValidate="txtt_pass2" ControlToCompare="txtt_pass" Display="Dynamic" ErrorMessage="两次输入的密码不一致" /></td></tr>
            <tr><td>重设密码问题</td><td><asp:TextBox ID="txtNewQuestion" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvNewQuestion" runat="server" ControlToValidate="txtNewQuestion" Display="Dynamic" ErrorMessage="请输入问题" /></td></tr>
            <tr><td>答案</td><td><asp:TextBox ID="txtNewAnswer" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="rfvNewAnswer" runat="server" ControlToValidate="txtNewAnswer" Display="Dynamic" ErrorMessage="请输入答案" /></td></tr>
        </table>
        <p><asp:Button ID="btnSubmit" runat="server" Text="提交" OnClick="btnSubmit_Click" /></p>
        <uc:RFooter ID="RFooter" runat="server" />
    </form>
</body>
</html>
