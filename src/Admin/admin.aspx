<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin.aspx.cs" Inherits="Elrorex.BS_Admin" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 用户账号</h3>
    <div>
        <asp:Button ID="Button2" runat="server" Text="账号列表" OnClick="Button2_Click" />
        <asp:Button ID="Button1" runat="server" Text="添加账号" OnClick="Button1_Click" />
    </div>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <asp:Panel ID="PanelAdd" runat="server">
        <table>
            <tr><td>账号类型：</td><td>
                <asp:DropDownList ID="DDLAdminType" runat="server">
                    <asp:ListItem Value="admin" Text="管理员"></asp:ListItem>
                    <asp:ListItem Value="checker" Text="检查员"></asp:ListItem>
                    <asp:ListItem Value="saler" Text="销售员" Selected="True"></asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>用户账号：</td><td><asp:TextBox ID="TxtUserID" runat="server" MaxLength="20"></asp:TextBox></td></tr>
            <tr><td>姓名：</td><td><asp:TextBox ID="TxtUserName" runat="server" MaxLength="20"></asp:TextBox></td></tr>
            <tr><td>密码：</td><td><asp:TextBox ID="TxtPassWord" runat="server" TextMode="Password" MaxLength="30"></asp:TextBox></td></tr>
            <tr><td>状态：</td><td>
                <asp:DropDownList ID="DDLState" runat="server">
                    <asp:ListItem Value="Y">Y</asp:ListItem>
                    <asp:ListItem Value="N">N</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td></td><td><asp:Button ID="BT_Add" runat="server" Text="添加" OnClick="BT_Add_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true"
            OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
            OnRowDeleting="GridView1_RowDeleting" OnRowDataBound="GridView1_RowDataBound" OnPageIndexChanging="GridView1_PageIndexChanging">
            <Columns>
                <asp:BoundField DataField="UserID" HeaderText="账号" ReadOnly="true" />
                <asp:BoundField DataField="UserName" HeaderText="姓名" />
                <asp:TemplateField HeaderText="密码">
                    <ItemTemplate><%# Eval("PassWord") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="TxtPassWord" runat="server" TextMode="Password" MaxLength="30"></asp:TextBox>(空白不修改)</EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="状态">
                    <ItemTemplate><%# Eval("State") %></ItemTemplate>
                    <EditItemTemplate>
                        <asp:DropDownList ID="DDLState" runat="server" SelectedValue='<%# Eval("State") %>'>
                            <asp:ListItem Value="Y">Y</asp:ListItem>
                            <asp:ListItem Value="N">N</asp:ListItem>
                        </asp:DropDownList>
                    </EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="权限组">
                    <ItemTemplate><%# Eval("RoleName") %></ItemTemplate>
                    <EditItemTemplate><asp:DropDownList ID="DDLRoleName" runat="server"></asp:DropDownList></EditItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="账号类型">
                    <ItemTemplate><%# Eval("AdminTypeName") %></ItemTemplate>
                    <EditItemTemplate>
                        <asp:DropDownList ID="DDLAdminType_GV" runat="server" SelectedValue='<%# Eval("AdminType") %>'>
                            <asp:ListItem Value="admin" Text="管理员"></asp:ListItem>
                            <asp:ListItem Value="checker" Text="检查员"></asp:ListItem>
                            <asp:ListItem Value="saler" Text="销售员"></asp:ListItem>
                        </asp:DropDownList>
                    </EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="EditDate" HeaderText="修改时间" ReadOnly="true" />
                <asp:CommandField ShowEditButton="true" EditText="编辑" UpdateText="更新" CancelText="取消" HeaderText="编辑" />
                <asp:CommandField ShowDeleteButton="true" ButtonType="Link" DeleteText="删除" HeaderText="删除" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
