<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="config.aspx.cs" Inherits="Elrorex.BS_Config" MasterPageFile="~/SiteMenu.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 系统设定</h3>
    <asp:Label ID="LabMsg" runat="server"></asp:Label>
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" AllowPaging="true"
        OnRowEditing="GridView1_RowEditing" OnRowUpdating="GridView1_RowUpdating" OnRowCancelingEdit="GridView1_RowCancelingEdit"
        OnRowDataBound="GridView1_RowDataBound" OnPageIndexChanging="GridView1_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="ID" HeaderText="ID" ReadOnly="true" />
            <asp:BoundField DataField="ConfigCode" HeaderText="代码" ReadOnly="true" />
            <asp:BoundField DataField="ConfigName" HeaderText="项目" ReadOnly="true" />
            <asp:TemplateField HeaderText="设定值">
                <ItemTemplate><%# Eval("ConfigValue") %></ItemTemplate>
                <EditItemTemplate><asp:TextBox ID="TxtConfigValueEdit" runat="server" Text='<%# Eval("ConfigValue") %>' MaxLength="20"></asp:TextBox></EditItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Comment" HeaderText="说明" ReadOnly="true" />
            <asp:CommandField ShowEditButton="true" EditText="编辑" UpdateText="更新" CancelText="取消" HeaderText="编辑" />
        </Columns>
    </asp:GridView>
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder_Footer" runat="server"></asp:Content>
