<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Setting.aspx.cs" Inherits="Elrorex.Setting" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 个人资料</h3>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <table>
        <tr><td>ID：</td><td><asp:TextBox ID="TxtID" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
        <tr><td>账号：</td><td><asp:TextBox ID="TxtUserID" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
        <tr><td>姓名：</td><td><asp:TextBox ID="TxtUserName" runat="server" MaxLength="20"></asp:TextBox></td></tr>
        <tr><td>新密码：</td><td><asp:TextBox ID="TxtPassWord" runat="server" TextMode="Password" MaxLength="30"></asp:TextBox>(空白不修改)</td></tr>
        <tr><td>状态：</td><td>
            <asp:DropDownList ID="DDLState" runat="server">
                <asp:ListItem Value="Y">Y</asp:ListItem>
                <asp:ListItem Value="N">N</asp:ListItem>
            </asp:DropDownList></td></tr>
        <tr><td>修改时间：</td><td><asp:TextBox ID="TxtEditDate" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
        <tr><td>登陆时间：</td><td><asp:TextBox ID="TxtLoginDate" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
        <tr><td>头像：</td><td><asp:Literal ID="FaceImg_Edit" runat="server"></asp:Literal><br />
            <input type="file" id="FacePhoto_Edit" runat="server" /> (jpg/gif/bmp/png，500K以内)</td></tr>
        <tr><td></td><td><asp:Button ID="BT_Add" runat="server" Text="保存个人资料" OnClick="BT_Add_Click" /></td></tr>
    </table>
    <h4>重设密码问题</h4>
    <table>
        <tr><td>问题：</td><td>
            <asp:DropDownList ID="DDLQuestion" runat="server">
                <asp:ListItem Value="">请选择</asp:ListItem>
                <asp:ListItem Value="您的出生地是？">您的出生地是？</asp:ListItem>
                <asp:ListItem Value="您母亲的姓名是？">您母亲的姓名是？</asp:ListItem>
                <asp:ListItem Value="您就读的小学是？">您就读的小学是？</asp:ListItem>
                <asp:ListItem Value="您最喜欢的颜色是？">您最喜欢的颜色是？</asp:ListItem>
            </asp:DropDownList></td></tr>
        <tr><td>旧答案：</td><td><asp:TextBox ID="TxtAnswerOld" runat="server" MaxLength="50"></asp:TextBox>(首次设置免填)</td></tr>
        <tr><td>新答案：</td><td><asp:TextBox ID="TxtAnswer" runat="server" MaxLength="50"></asp:TextBox></td></tr>
        <tr><td></td><td><asp:Button ID="BT_SetAnswer" runat="server" Text="保存问题答案" OnClick="BT_SetAnswer_Click" /></td></tr>
    </table>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
