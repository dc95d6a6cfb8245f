<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="CustomerFollowType.aspx.cs" Inherits="Elrorex.CustomerFollowType" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h3><i class="<%= PageIcon %>"></i> 跟进方式</h3>
<div><asp:Label ID="LabMsg" runat="server" /></div>
<p>
    <asp:Button ID="Button2" runat="server" Text="跟进方式列表" OnClick="Button2_Click" />
    <asp:Button ID="Button1" runat="server" Text="添加跟进方式" OnClick="Button1_Click" />
</p>
<asp:Panel ID="PanelAdd" runat="server">
    跟进方式：<asp:TextBox ID="TxtGradeName" runat="server" />
    状态：<asp:DropDownList ID="DDLState" runat="server">
        <asp:ListItem Value="">请选择</asp:ListItem>
        <asp:ListItem Value="Y">Y</asp:ListItem>
        <asp:ListItem Value="N">N</asp:ListItem>
    </asp:DropDownList>
    <asp:Button ID="BT_Add" runat="server" Text="添加" OnClick="BT_Add_Click" />
</asp:Panel>
<asp:Panel ID="PanelData" runat="server">
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="False" AllowPaging="True" DataKeyNames="CustFollTypeID"
        OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
        OnRowDeleting="GridView1_RowDeleting" OnRowDataBound="GridView1_RowDataBound" OnPageIndexChanging="GridView1_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="FollTypeName" HeaderText="跟进方式" />
            <asp:TemplateField HeaderText="状态">
                <ItemTemplate><%# Eval("State") %></ItemTemplate>
                <EditItemTemplate>
                    <asp:DropDownList ID="DDLState" runat="server" SelectedValue='<%# Bind("State") %>'>
                        <asp:ListItem Value="Y">Y</asp:ListItem>
                        <asp:ListItem Value="N">N</asp:ListItem>
                    </asp:DropDownList>
                </EditItemTemplate>
            </asp:TemplateField>
            <asp:CommandField ShowEditButton="True" EditText="编辑" UpdateText="保存" CancelText="取消" />
            <asp:CommandField ShowDeleteButton="True" DeleteText="删除" />
        </Columns>
    </asp:GridView>
</asp:Panel>
</asp:Content>
