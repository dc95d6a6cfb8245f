<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BS_Notice.aspx.cs" Inherits="Elrorex.BS_Notice" MasterPageFile="~/SiteMenu.Master" ValidateRequest="false" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 公告管理</h3>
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
    <asp:Panel ID="PanelAdd" runat="server">
        <table>
            <tr><td>标题：</td><td><input type="text" id="TxtNoTitle" runat="server" maxlength="50" /></td></tr>
            <tr><td>状态：</td><td>
                <asp:DropDownList ID="DDLState" runat="server">
                    <asp:ListItem Value="Y">Y</asp:ListItem>
                    <asp:ListItem Value="N">N</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>显示对象：</td><td>
                <asp:DropDownList ID="DDLShowType" runat="server">
                    <asp:ListItem Value="all">全部</asp:ListItem>
                    <asp:ListItem Value="teacher">教师</asp:ListItem>
                    <asp:ListItem Value="student">学员</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>内容：</td><td><textarea id="TxtEditor" runat="server" rows="12" cols="80"></textarea></td></tr>
            <tr><td></td><td><asp:Button ID="BT_Add" runat="server" Text="添加" OnClick="BT_Add_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="PanelEdit" runat="server">
        <table>
            <tr><td>ID：</td><td><asp:TextBox ID="TxtID_Edit" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
            <tr><td>标题：</td><td><asp:TextBox ID="TxtNoTitle_Edit" runat="server" MaxLength="50"></asp:TextBox></td></tr>
            <tr><td>状态：</td><td>
                <asp:DropDownList ID="DDLState_Edit" runat="server">
                    <asp:ListItem Value="Y">Y</asp:ListItem>
                    <asp:ListItem Value="N">N</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>显示对象：</td><td>
                <asp:DropDownList ID="DDLShowType_Edit" runat="server">
                    <asp:ListItem Value="all">全部</asp:ListItem>
                    <asp:ListItem Value="teacher">教师</asp:ListItem>
                    <asp:ListItem Value="student">学员</asp:ListItem>
                </asp:DropDownList></td></tr>
            <tr><td>内容：</td><td><textarea id="TxtEditorEdit" runat="server" rows="12" cols="80"></textarea></td></tr>
            <tr><td></td><td><asp:Button ID="BT_Edit" runat="server" Text="保存" OnClick="BT_Edit_Click" /></td></tr>
        </table>
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true"
            OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
            OnRowDeleting="GridView1_RowDeleting" OnRowDataBound="GridView1_RowDataBound" OnPageIndexChanging="GridView1_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="标题">
                    <ItemTemplate><asp:HyperLink ID="HyperLink1" runat="server" Text='<%# Eval("NoTitle") %>' NavigateUrl='<%# "~/Public/ViewNotice.aspx?ID=" + Eval("ID") %>' Target="_blank"></asp:HyperLink></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="TxtNoTitle" runat="server" Text='<%# Eval("NoTitle") %>' MaxLength="50"></asp:TextBox></EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="UserID" HeaderText="发布人" ReadOnly="true" />
                <asp:BoundField DataField="NoDate" HeaderText="日期" ReadOnly="true" />
                <asp:BoundField DataField="ShowType" HeaderText="显示对象" ReadOnly="true" />
                <asp:TemplateField HeaderText="状态">
                    <ItemTemplate><%# Eval("State") %></ItemTemplate>
                    <EditItemTemplate>
                        <asp:DropDownList ID="DDLState" runat="server" SelectedValue='<%# Eval("State") %>'>
                            <asp:ListItem Value="Y">Y</asp:ListItem>
                            <asp:ListItem Value="N">N</asp:ListItem>
                        </asp:DropDownList>
                    </EditItemTemplate>
                </asp:TemplateField>
                <asp:CommandField ShowEditButton="true" EditText="编辑" UpdateText="更新" CancelText="取消" HeaderText="编辑" />
                <asp:CommandField ShowDeleteButton="true" ButtonType="Link" DeleteText="删除" HeaderText="删除" />
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
