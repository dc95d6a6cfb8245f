<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="HistoryTrans.aspx.cs" Inherits="Elrorex.HistoryTrans" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 转交记录</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:DropDownList ID="DDLTransType" runat="server">
            <asp:ListItem Value="CreateUser" Text="我转交的" />
            <asp:ListItem Value="ChangeUser" Text="我接收的" />
        </asp:DropDownList>
        申请日期 <asp:TextBox ID="TxtDateStart" runat="server" /> - <asp:TextBox ID="TxtDateEnd" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelOpen" runat="server">
        <p>转交人 <asp:Label ID="LabUserName" runat="server" /> 申请日期 <asp:Label ID="LabCreateDate" runat="server" />
            状态 <asp:Label ID="LabCheckState" runat="server" /></p>
        <p>接收人 <asp:Label ID="LabChangeUser" runat="server" /> 接收日期 <asp:Label ID="LabChangeDate" runat="server" /></p>
        <p>转交说明 <asp:Label ID="LabCustomerTransName" runat="server" /></p>
        <asp:Label ID="LabCustomerTransID" runat="server" style="display:none" />
        <asp:Label ID="LabRowIndexID" runat="server" style="display:none" />
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" DataKeyNames="ID"
            OnRowDataBound="GridView2_RowDataBound" OnRowCommand="GridView1_RowCommand">
            <Columns>
                <asp:TemplateField HeaderText="选择"><ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="FromName" HeaderText="来源" />
                <asp:BoundField DataField="TypeName" HeaderText="类型" />
                <asp:BoundField DataField="ProductName" HeaderText="意向产品" />
                <asp:BoundField DataField="State" HeaderText="状态" />
                <asp:TemplateField HeaderText="操作"><ItemTemplate><asp:Button ID="BtView" runat="server" Text="查看" CommandName="ViewUI" CommandArgument='<%# Eval("CustomerID") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Panel ID="PanelApply" runat="server">
            <asp:Button ID="BT_UnApply" runat="server" Text="取消勾选客户的转交" OnClick="BT_UnApply_Click" />
        </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true"
            OnRowCommand="GridView1_RowCommand" OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:BoundField DataField="UserName" HeaderText="转交人" />
                <asp:BoundField DataField="CreateDate" HeaderText="申请日期" />
                <asp:BoundField DataField="CheckState" HeaderText="状态" />
                <asp:BoundField DataField="ChangeDate" HeaderText="处理日期" />
                <asp:TemplateField HeaderText="转交说明"><ItemTemplate><asp:TextBox ID="TxtCustomerTransName" runat="server" ReadOnly="true" Text='<%# Eval("CustomerTransName") %>' /></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="操作"><ItemTemplate><asp:Button ID="BtOpen" runat="server" Text="打开" CommandName="OpenUI" CommandArgument='<%# Eval("CustomerTransID") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
