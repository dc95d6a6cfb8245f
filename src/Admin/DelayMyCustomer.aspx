<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="DelayMyCustomer.aspx.cs" Inherits="Elrorex.DelayMyCustomer" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 客户延期</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="客户列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtMenuTrans" runat="server" Text="延期勾选客户" OnClick="BtMenuTrans_Click" />
        <asp:Button ID="BtMenuTransAll" runat="server" Text="延期所有客户" OnClick="BtMenuTransAll_Click" />
    </p>
    <p>
        跟进日期 <asp:TextBox ID="TxtStartDate" runat="server" /> - <asp:TextBox ID="TxtEndDate" runat="server" />
        <asp:DropDownList ID="DDLCustomerType" runat="server" />
        <asp:DropDownList ID="DDLDecorateProgress" runat="server" />
        <asp:DropDownList ID="DDLFollowStage" runat="server" />
        电话 <asp:TextBox ID="TxtCustPhone_Find" runat="server" />
        <asp:Button ID="BtSearch" runat="server" Text="查询" OnClick="BtSearch_Click" />
    </p>
    <asp:Panel ID="PanelTransAll" runat="server" Visible="false">
        <h4>延期所有客户</h4>
        <p>延期天数 <asp:TextBox ID="TxtDelayDays_P" runat="server" /></p>
        <p>可延期客户数 <asp:Label ID="LabCustCount" runat="server" /></p>
        <p>延期说明 <asp:TextBox ID="TxtCustomerTransName_P" runat="server" MaxLength="100" /></p>
        <div style="display:none">
            <asp:GridView ID="GridView3" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID">
                <Columns>
                    <asp:BoundField DataField="CustomerID" HeaderText="客户编号" />
                </Columns>
            </asp:GridView>
        </div>
        <asp:Button ID="BT_Trans_P" runat="server" Text="提交延期申请" OnClick="BT_Trans_P_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelTrans" runat="server" Visible="false">
        <h4>延期勾选客户</h4>
        <p>延期天数 <asp:TextBox ID="TxtDelayDays" runat="server" /></p>
        <p>延期说明 <asp:TextBox ID="TxtCustomerTransName_C" runat="server" MaxLength="100" /></p>
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID">
            <Columns>
                <asp:BoundField DataField="CustomerName" HeaderText="姓名" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerFrom" HeaderText="来源" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerType" HeaderText="类型" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerProduct" HeaderText="意向产品" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerProgress" HeaderText="装修进度" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerFollowStage" HeaderText="跟进阶段" HtmlEncode="false" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="BT_Trans_C" runat="server" Text="提交延期申请" OnClick="BT_Trans_C_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID" AllowPaging="true"
            OnRowCommand="GridView1_RowCommand" OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:TemplateField HeaderText="选择"><ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="FromName" HeaderText="来源" />
                <asp:BoundField DataField="TypeName" HeaderText="类型" />
                <asp:BoundField DataField="ProductName" HeaderText="意向产品" />
                <asp:BoundField DataField="CustPhone" HeaderText="电话" />
                <asp:BoundField DataField="CreateDate" HeaderText="建档日期" />
                <asp:BoundField DataField="LastFollowDate" HeaderText="跟进日期" />
                <asp:BoundField DataField="DecorateProgressName" HeaderText="装修进度" />
                <asp:BoundField DataField="FollowStageName" HeaderText="跟进阶段" />
                <asp:BoundField DataField="ExpirationDate" HeaderText="到期日期" />
                <asp:BoundField DataField="ExpHour" HeaderText="超期小时" />
                <asp:TemplateField HeaderText="操作"><ItemTemplate><asp:Button ID="BtView" runat="server" Text="查看" CommandName="ViewUI" CommandArgument='<%# Eval("CustomerID") %>' /></ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
    </asp:Panel>
</asp:Content>
