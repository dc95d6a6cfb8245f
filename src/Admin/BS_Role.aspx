<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BS_Role.aspx.cs" Inherits="Elrorex.BS_Role" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 权限组</h3>
    <div>
        <asp:Button ID="BtMenuList" runat="server" Text="资料列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtMenuAdd" runat="server" Text="添加" OnClick="BtMenuAdd_Click" />
        <asp:Button ID="BtMenuEdit" runat="server" Text="修改" OnClick="BtMenuEdit_Click" />
        <asp:Button ID="BtDel" runat="server" Text="删除" OnClientClick="document.getElementById('DelBox').style.display='';return false;" />
    </div>
    <div id="DelBox" style="display:none">
        确认删除勾选的数据吗？
        <asp:Button ID="BtMenuDel" runat="server" Text="确认删除" OnClick="BtMenuDel_Click" />
        <input type="button" value="取消" onclick="document.getElementById('DelBox').style.display='none';" />
    </div>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <asp:Panel ID="PanelEdit" runat="server">
        <table>
            <tr><td>ID：</td><td><asp:TextBox ID="TxtID_Edit" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
            <tr><td>权限组：</td><td><asp:TextBox ID="TxtRoleName_Edit" runat="server" MaxLength="20"></asp:TextBox></td></tr>
            <tr><td>状态：</td><td>
                <asp:DropDownList ID="DDLState_Edit" runat="server">
                    <asp:ListItem Value="Y">Y</asp:ListItem>
                    <asp:ListItem Value="N">N</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>备注：</td><td><asp:TextBox ID="TxtComment_Edit" runat="server" TextMode="MultiLine"></asp:TextBox></td></tr>
            <tr><td>菜单权限：</td><td>
                <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="false">
                    <Columns>
                        <asp:TemplateField>
                            <ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" Checked='<%# Convert.ToBoolean(Eval("IsChecked")) %>' /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="PageIco" HtmlEncode="false" />
                        <asp:BoundField DataField="PageName" HeaderText="菜单" HtmlEncode="false" />
                    </Columns>
                </asp:GridView></td></tr>
            <tr><td></td><td><asp:Button ID="BT_Edit" runat="server" Text="保存" OnClick="BT_Edit_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="PanelAdd" runat="server">
        <table>
            <tr><td>权限组：</td><td><asp:TextBox ID="TxtRoleName_Add" runat="server" MaxLength="20"></asp:TextBox></td></tr>
            <tr><td>状态：</td><td>
                <asp:DropDownList ID="DDLState_Add" runat="server">
                    <asp:ListItem Value="Y">Y</asp:ListItem>
                    <asp:ListItem Value="N">N</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>备注：</td><td><asp:TextBox ID="TxtComment_Add" runat="server" TextMode="MultiLine"></asp:TextBox></td></tr>
            <tr><td></td><td><asp:Button ID="BT_Add" runat="server" Text="添加" OnClick="BT_Add_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true"
            OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
            OnRowDataBound="GridView1_RowDataBound" OnPageIndexChanging="GridView1_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="RoleType" HeaderText="类型" ReadOnly="true" />
                <asp:TemplateField HeaderText="权限组">
                    <ItemTemplate><asp:Label ID="LabRoleName" runat="server" Text='<%# Eval("RoleName") %>'></asp:Label></ItemTemplate>
                    <EditItemTemplate>
                        <asp:TextBox ID="TxtRoleName" runat="server" Text='<%# Eval("RoleName") %>' MaxLength="20"></asp:TextBox>
                        <asp:Label ID="LabRoleName" runat="server" Text='<%# Eval("RoleName") %>' Visible="false"></asp:Label>
                    </EditItemTemplate>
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
                <asp:TemplateField HeaderText="备注">
                    <ItemTemplate><%# Eval("ShortComment") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="TxtComment" runat="server" Text='<%# Eval("Comment") %>'></asp:TextBox></EditItemTemplate>
                </asp:TemplateField>
                <asp:CommandField ShowEditButton="true" EditText="编辑" UpdateText="更新" CancelText="取消" HeaderText="编辑" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
