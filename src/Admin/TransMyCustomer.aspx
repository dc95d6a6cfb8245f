<%@ Page Language="C#" MasterPageFile="~/SiteMenu.Master" AutoEventWireup="true" CodeBehind="TransMyCustomer.aspx.cs" Inherits="Elrorex.TransMyCustomer" %>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><i class="<%= PageIcon %>"></i> 客户转交</h3>
    <p><asp:Label ID="LabMsg" runat="server" /></p>
    <p>
        <asp:Button ID="BtMenuList" runat="server" Text="客户列表" OnClick="BtMenuList_Click" />
        <asp:Button ID="BtMenuTrans" runat="server" Text="转交勾选客户" OnClick="BtMenuTrans_Click" />
        <asp:Button ID="BtMenuTransAll" runat="server" Text="转交所有客户" OnClick="BtMenuTransAll_Click" />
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
    <asp:Panel ID="PanelTransAll" runat="server" Visible="false">
        <h4>转交所有客户</h4>
        <p>转交给 <asp:DropDownList ID="DDLUserID_P" runat="server" /></p>
        <p>可转交客户数 <asp:Label ID="LabCustCount" runat="server" /></p>
        <p>转交说明 <asp:TextBox ID="TxtCustomerTransName_P" runat="server" MaxLength="100" /></p>
        <div style="display:none">
            <asp:GridView ID="GridView3" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID">
                <Columns>
                    <asp:BoundField DataField="CustomerID" HeaderText="客户编号" />
                </Columns>
            </asp:GridView>
        </div>
        <asp:Button ID="BT_Trans_P" runat="server" Text="提交转交申请" OnClick="BT_Trans_P_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelTrans" runat="server" Visible="false">
        <h4>转交勾选客户</h4>
        <p>转交给 <asp:DropDownList ID="DDLUserID_C" runat="server" /></p>
        <p>转交说明 <asp:TextBox ID="TxtCustomerTransName_C" runat="server" MaxLength="100" /></p>
        <asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID" OnRowDataBound="GridView2_RowDataBound">
            <Columns>
                <asp:BoundField DataField="CustomerName" HeaderText="姓名" HtmlEncode="false" />
                <asp:BoundField DataField="UserName" HeaderText="所属人员" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerFrom" HeaderText="来源" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerType" HeaderText="类型" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerProduct" HeaderText="意向产品" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerProgress" HeaderText="装修进度" HtmlEncode="false" />
                <asp:BoundField DataField="CustomerFollowStage" HeaderText="跟进阶段" HtmlEncode="false" />
                <asp:BoundField DataField="ExpHour" HeaderText="超期小时" HtmlEncode="false" />
            </Columns>
        </asp:GridView>
        <asp:Button ID="BT_Trans_C" runat="server" Text="提交转交申请" OnClick="BT_Trans_C_Click" />
    </asp:Panel>
    <asp:Panel ID="PanelData" runat="server">
        <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" DataKeyNames="CustomerID" AllowPaging="true"
            OnRowDataBound="GridView1_RowDataBound" OnRowCommand="GridView1_RowCommand"
            OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCancelingEdit="GridView1_RowCancelingEdit">
            <Columns>
                <asp:TemplateField HeaderText="选择"><ItemTemplate><asp:CheckBox ID="CheckSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="CustName" HeaderText="姓名" />
                <asp:BoundField DataField="UserName" HeaderText="所属人员" />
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
