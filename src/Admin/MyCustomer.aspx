<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="MyCustomer.aspx.cs" Inherits="Elrorex.MyCustomer" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 我的客户</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="客户列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtMenuAdd" runat="server" Text="添加客户" OnClick="BtMenuAdd_Click" />
    </p>
    <p>
        跟进日期 <asp:TextBox ID="TxtStartDate" runat="server" /> - <asp:TextBox ID="TxtEndDate" runat="server" />
        <asp:DropDownList ID="DDLCustomerType" runat="server" />
        <asp:DropDownList ID="DDLDecorateProgress" runat="server" />
        <asp:DropDownList ID="DDLFollowStage" runat="server" />
        电话 <asp:TextBox ID="TxtCustPhone_Find" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelAdd" runat="server">
        <h4>添加客户</h4>
        <p>客户姓名 <asp:TextBox ID="TxtCustName_Add" runat="server" MaxLength="20" /></p>
        <p>联系电话 <asp:TextBox ID="TxtCustPhone_Add" runat="server" MaxLength="20" /></p>
        <p>QQ/微信 <asp:TextBox ID="TxtCustQQ_Add" runat="server" MaxLength="50" /></p>
        <p>客户地址 <asp:TextBox ID="TxtCustAddress_Add" runat="server" MaxLength="50" /></p>
        <p>生日 <asp:TextBox ID="TxtCustBirth_Add" runat="server" /> (yyyy-MM-dd)</p>
        <p>客户来源 <asp:DropDownList ID="DDLFromID_Add" runat="server" /></p>
        <p>客户类型 <asp:DropDownList ID="DDLTypeID_Add" runat="server" /></p>
        <p>意向产品 <asp:DropDownList ID="DDLProductID_Add" runat="server" /></p>
        <p>跟进方式 <asp:DropDownList ID="DDLCustomerFollowType_Add" runat="server" /></p>
        <p>装修进度 <asp:DropDownList ID="DDLDecorateProgress_Add" runat="server" /></p>
        <p>跟进阶段 <asp:DropDownList ID="DDLFollowStage_Add" runat="server" /></p>
        <p>房屋户型 <asp:DropDownList ID="DDLHouseModel_Add" runat="server" /></p>
        <p>房屋性质 <asp:DropDownList ID="DDLHouseProperty_Add" runat="server" /></p>
        <p>跟进备注 <asp:DropDownList ID="DDLFollowMark_Add" runat="server" /></p>
        <p>其他内容 <asp:TextBox ID="TxtCFOther_Add" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
        <asp:Button ID="BT_Add" runat="server" Text="添加" OnClick="BT_Add_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelEdit" runat="server">
        <h4>编辑客户</h4>
        <p>客户编号 <asp:TextBox ID="TxtCustID_Edit" runat="server" ReadOnly="true" /></p>
        <p>客户姓名 <asp:TextBox ID="TxtCustName_Edit" runat="server" MaxLength="20" /></p>
        <p>联系电话 <asp:TextBox ID="TxtCustPhone_Edit" runat="server" MaxLength="20" /></p>
        <p>QQ/微信 <asp:TextBox ID="TxtCustQQ_Edit" runat="server" MaxLength="50" /></p>
        <p>客户地址 <asp:TextBox ID="TxtCustAddress_Edit" runat="server" MaxLength="50" /></p>
        <p>生日 <asp:TextBox ID="TxtCustBirth_Edit" runat="server" /> (yyyy-MM-dd)</p>
        <p>客户来源 <asp:DropDownList ID="DDLCustFromID_Edit" runat="server" /></p>
        <p>客户类型 <asp:DropDownList ID="DDLCustTypeID_Edit" runat="server" /></p>
        <p>意向产品 <asp:DropDownList ID="DDLCustProductID_Edit" runat="server" /></p>
        <asp:Button ID="BT_Edit" runat="server" Text="保存" OnClick="BT_Edit_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID" AllowPaging="true"
            OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand"
            OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="CustPhone" HeaderText="电话" />
                <asp:BoundField DataField="CustQQ" HeaderText="QQ/微信" />
                <asp:BoundField DataField="FromName" HeaderText="来源" />
                <asp:BoundField DataField="TypeName" HeaderText="类型" />
                <asp:BoundField DataField="ProductName" HeaderText="意向产品" />
                <asp:BoundField DataField="DecorateProgressName" HeaderText="装修进度" />
                <asp:BoundField DataField="FollowStageName" HeaderText="跟进阶段" />
                <asp:BoundField DataField="CreateDate" HeaderText="建档日期" />
                <asp:BoundField DataField="LastFollowDate" HeaderText="跟进日期" />
                <asp:BoundField DataField="ExpirationDate" HeaderText="到期日期" />
                <asp:BoundField DataField="ExpHour" HeaderText="超期小时" />
                <asp:BoundField DataField="DelayDays" HeaderText="延期天数" />
                <asp:BoundField DataField="IsDayStart" HeaderText="周期状态" />
                <asp:TemplateField HeaderText="操作">
                    <ItemTemplate>
                        <asp:Button ID="ButtonEdit" runat="server" Text="编辑" CommandName="EditUI" CommandArgument='<%# Eval("CustomerID") %>' />
                        <asp:Button ID="ButtonView" runat="server" Text="查看" CommandName="ViewUI" CommandArgument='<%# Eval("CustomerID") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
