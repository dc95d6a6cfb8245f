<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="SafeCustomer.aspx.cs" Inherits="Elrorex.SafeCustomer" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 封存客户</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="客户列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtDel" runat="server" Text="删除勾选客户" OnClick="BtMenuDel_Click" OnClientClick="return confirm('确定删除勾选的客户？');" />
        <asp:Button ID="BtExport" runat="server" Text="导出Excel" Visible="false" OnClick="BtExport_Click" />
    </p>
    <p>
        跟进日期 <asp:TextBox ID="TxtStartDate" runat="server" /> - <asp:TextBox ID="TxtEndDate" runat="server" />
        <asp:DropDownList ID="DDLCustomerType" runat="server" />
        <asp:DropDownList ID="DDLDecorateProgress" runat="server" />
        <asp:DropDownList ID="DDLFollowStage" runat="server" />
        <asp:DropDownList ID="DDLUserID" runat="server" />
        电话 <asp:TextBox ID="TxtCustPhone_Find" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelEdit" runat="server">
        <h4>激活客户</h4>
        <p>客户编号 <asp:TextBox ID="TxtCustID_Edit" runat="server" ReadOnly="true" /></p>
        <p>客户姓名 <asp:TextBox ID="TxtCustName_Edit" runat="server" ReadOnly="true" /></p>
        <p>联系电话 <asp:TextBox ID="TxtCustPhone_Edit" runat="server" ReadOnly="true" /></p>
        <p>QQ/微信 <asp:TextBox ID="TxtCustQQ_Edit" runat="server" ReadOnly="true" /></p>
        <p>客户地址 <asp:TextBox ID="TxtCustAddress_Edit" runat="server" ReadOnly="true" /></p>
        <p>生日 <asp:TextBox ID="TxtCustBirth_Edit" runat="server" ReadOnly="true" /></p>
        <p>客户来源 <asp:DropDownList ID="DDLCustFromID_Edit" runat="server" Enabled="false" /></p>
        <p>意向产品 <asp:DropDownList ID="DDLCustProductID_Edit" runat="server" Enabled="false" /></p>
        <p>激活为类型 <asp:DropDownList ID="DDLCustTypeID_Edit" runat="server" /></p>
        <p>客户归属 <asp:DropDownList ID="DDLUserID_Edit" runat="server" /> <asp:Label ID="LabUserName_Edit" runat="server" /></p>
        <asp:Button ID="BT_Edit" runat="server" Text="激活" OnClick="BT_Edit_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID" AllowPaging="true"
            OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand"
            OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:TemplateField HeaderText="选择"><ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="CustPhone" HeaderText="电话" />
                <asp:BoundField DataField="FromName" HeaderText="来源" />
                <asp:BoundField DataField="TypeName" HeaderText="类型" />
                <asp:BoundField DataField="ProductName" HeaderText="意向产品" />
                <asp:BoundField DataField="DecorateProgressName" HeaderText="装修进度" />
                <asp:BoundField DataField="FollowStageName" HeaderText="跟进阶段" />
                <asp:BoundField DataField="LastFollowDate" HeaderText="跟进日期" />
                <asp:BoundField DataField="UserName" HeaderText="所属人员" />
                <asp:TemplateField HeaderText="操作">
                    <ItemTemplate>
                        <asp:Button ID="ButtonEdit" runat="server" Text="激活" CommandName="EditUI" CommandArgument='<%# Eval("CustomerID") %>' />
                        <asp:Button ID="ButtonView" runat="server" Text="查看" CommandName="ViewUI" CommandArgument='<%# Eval("CustomerID") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>
    <div style="display:none">
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="true" />
    </div>
</asp:Content>
