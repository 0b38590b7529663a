namespace IBosa
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle19 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle20 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tcMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.dgAllOrders = new System.Windows.Forms.DataGridView();
            this.genRefIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lastEventTimeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statusDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.symbolDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.priceDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.amountDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sharesFilledDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sharesRemainingDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.algoStrategyDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.orderIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.orderInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dgEvents = new System.Windows.Forms.DataGridView();
            this.eventTimeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eventTypeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eventMessageDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eventInfoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.eAllOrdersSymbol = new System.Windows.Forms.TextBox();
            this.chbAllOrdersSymbolFilter = new System.Windows.Forms.CheckBox();
            this.chbAllOrdersStatusesFilter = new System.Windows.Forms.CheckBox();
            this.cbAllOrdersStatuses = new System.Windows.Forms.ComboBox();
            this.dtpAllOrdersDate = new System.Windows.Forms.DateTimePicker();
            this.chbAllOrdrersDateFilter = new System.Windows.Forms.CheckBox();
            this.pgAllOrders = new System.Windows.Forms.PropertyGrid();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dgConnectivity = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.dgAllMessages = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOpenAppFolder = new System.Windows.Forms.Button();
            this.lblMsgPerSec = new System.Windows.Forms.Label();
            this.tcMain.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgAllOrders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.orderInfoBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgEvents)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventInfoBindingSource)).BeginInit();
            this.panel1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgConnectivity)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgAllMessages)).BeginInit();
            this.SuspendLayout();
            // 
            // tcMain
            // 
            this.tcMain.Controls.Add(this.tabPage1);
            this.tcMain.Controls.Add(this.tabPage2);
            this.tcMain.Controls.Add(this.tabPage3);
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(985, 566);
            this.tcMain.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitContainer);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Controls.Add(this.pgAllOrders);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(977, 540);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Orders";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(3, 28);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.dgAllOrders);
            this.splitContainer.Panel1MinSize = 60;
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.dgEvents);
            this.splitContainer.Panel2MinSize = 60;
            this.splitContainer.Size = new System.Drawing.Size(801, 509);
            this.splitContainer.SplitterDistance = 367;
            this.splitContainer.TabIndex = 7;
            // 
            // dgAllOrders
            // 
            this.dgAllOrders.AllowUserToAddRows = false;
            this.dgAllOrders.AllowUserToDeleteRows = false;
            this.dgAllOrders.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gainsboro;
            this.dgAllOrders.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgAllOrders.AutoGenerateColumns = false;
            this.dgAllOrders.ColumnHeadersHeight = 21;
            this.dgAllOrders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgAllOrders.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.genRefIDDataGridViewTextBoxColumn,
            this.lastEventTimeDataGridViewTextBoxColumn,
            this.statusDataGridViewTextBoxColumn,
            this.symbolDataGridViewTextBoxColumn,
            this.priceDataGridViewTextBoxColumn,
            this.amountDataGridViewTextBoxColumn,
            this.sharesFilledDataGridViewTextBoxColumn,
            this.sharesRemainingDataGridViewTextBoxColumn,
            this.algoStrategyDataGridViewTextBoxColumn,
            this.orderIDDataGridViewTextBoxColumn});
            this.dgAllOrders.DataSource = this.orderInfoBindingSource;
            this.dgAllOrders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAllOrders.Location = new System.Drawing.Point(0, 0);
            this.dgAllOrders.MultiSelect = false;
            this.dgAllOrders.Name = "dgAllOrders";
            this.dgAllOrders.ReadOnly = true;
            this.dgAllOrders.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dgAllOrders.RowHeadersVisible = false;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.DimGray;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.Window;
            this.dgAllOrders.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgAllOrders.RowTemplate.Height = 20;
            this.dgAllOrders.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgAllOrders.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgAllOrders.Size = new System.Drawing.Size(801, 367);
            this.dgAllOrders.TabIndex = 2;
            this.dgAllOrders.SelectionChanged += new System.EventHandler(this.dgAllOrders_SelectionChanged);
            // 
            // genRefIDDataGridViewTextBoxColumn
            // 
            this.genRefIDDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.genRefIDDataGridViewTextBoxColumn.DataPropertyName = "GenRefID";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.genRefIDDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.genRefIDDataGridViewTextBoxColumn.HeaderText = "GenRefID";
            this.genRefIDDataGridViewTextBoxColumn.MinimumWidth = 60;
            this.genRefIDDataGridViewTextBoxColumn.Name = "genRefIDDataGridViewTextBoxColumn";
            this.genRefIDDataGridViewTextBoxColumn.ReadOnly = true;
            this.genRefIDDataGridViewTextBoxColumn.Width = 80;
            // 
            // lastEventTimeDataGridViewTextBoxColumn
            // 
            this.lastEventTimeDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.lastEventTimeDataGridViewTextBoxColumn.DataPropertyName = "LastEventTime";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.Format = "G";
            dataGridViewCellStyle4.NullValue = null;
            this.lastEventTimeDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.lastEventTimeDataGridViewTextBoxColumn.HeaderText = "LastEventTime";
            this.lastEventTimeDataGridViewTextBoxColumn.MinimumWidth = 80;
            this.lastEventTimeDataGridViewTextBoxColumn.Name = "lastEventTimeDataGridViewTextBoxColumn";
            this.lastEventTimeDataGridViewTextBoxColumn.ReadOnly = true;
            this.lastEventTimeDataGridViewTextBoxColumn.Width = 103;
            // 
            // statusDataGridViewTextBoxColumn
            // 
            this.statusDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.statusDataGridViewTextBoxColumn.DataPropertyName = "Status";
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.statusDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.statusDataGridViewTextBoxColumn.HeaderText = "Status";
            this.statusDataGridViewTextBoxColumn.MinimumWidth = 45;
            this.statusDataGridViewTextBoxColumn.Name = "statusDataGridViewTextBoxColumn";
            this.statusDataGridViewTextBoxColumn.ReadOnly = true;
            this.statusDataGridViewTextBoxColumn.Width = 62;
            // 
            // symbolDataGridViewTextBoxColumn
            // 
            this.symbolDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.symbolDataGridViewTextBoxColumn.DataPropertyName = "Symbol";
            this.symbolDataGridViewTextBoxColumn.HeaderText = "Symbol";
            this.symbolDataGridViewTextBoxColumn.MinimumWidth = 50;
            this.symbolDataGridViewTextBoxColumn.Name = "symbolDataGridViewTextBoxColumn";
            this.symbolDataGridViewTextBoxColumn.ReadOnly = true;
            this.symbolDataGridViewTextBoxColumn.Width = 66;
            // 
            // priceDataGridViewTextBoxColumn
            // 
            this.priceDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.priceDataGridViewTextBoxColumn.DataPropertyName = "Price";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle6.Format = "N4";
            dataGridViewCellStyle6.NullValue = null;
            this.priceDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle6;
            this.priceDataGridViewTextBoxColumn.HeaderText = "Price";
            this.priceDataGridViewTextBoxColumn.MinimumWidth = 45;
            this.priceDataGridViewTextBoxColumn.Name = "priceDataGridViewTextBoxColumn";
            this.priceDataGridViewTextBoxColumn.ReadOnly = true;
            this.priceDataGridViewTextBoxColumn.Width = 56;
            // 
            // amountDataGridViewTextBoxColumn
            // 
            this.amountDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.amountDataGridViewTextBoxColumn.DataPropertyName = "Amount";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.amountDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle7;
            this.amountDataGridViewTextBoxColumn.HeaderText = "Amount";
            this.amountDataGridViewTextBoxColumn.MinimumWidth = 50;
            this.amountDataGridViewTextBoxColumn.Name = "amountDataGridViewTextBoxColumn";
            this.amountDataGridViewTextBoxColumn.ReadOnly = true;
            this.amountDataGridViewTextBoxColumn.Width = 68;
            // 
            // sharesFilledDataGridViewTextBoxColumn
            // 
            this.sharesFilledDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.sharesFilledDataGridViewTextBoxColumn.DataPropertyName = "SharesFilled";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.sharesFilledDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle8;
            this.sharesFilledDataGridViewTextBoxColumn.HeaderText = "SharesFilled";
            this.sharesFilledDataGridViewTextBoxColumn.MinimumWidth = 74;
            this.sharesFilledDataGridViewTextBoxColumn.Name = "sharesFilledDataGridViewTextBoxColumn";
            this.sharesFilledDataGridViewTextBoxColumn.ReadOnly = true;
            this.sharesFilledDataGridViewTextBoxColumn.Width = 89;
            // 
            // sharesRemainingDataGridViewTextBoxColumn
            // 
            this.sharesRemainingDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.sharesRemainingDataGridViewTextBoxColumn.DataPropertyName = "SharesRemaining";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.sharesRemainingDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle9;
            this.sharesRemainingDataGridViewTextBoxColumn.HeaderText = "SharesRemaining";
            this.sharesRemainingDataGridViewTextBoxColumn.MinimumWidth = 99;
            this.sharesRemainingDataGridViewTextBoxColumn.Name = "sharesRemainingDataGridViewTextBoxColumn";
            this.sharesRemainingDataGridViewTextBoxColumn.ReadOnly = true;
            this.sharesRemainingDataGridViewTextBoxColumn.Width = 115;
            // 
            // algoStrategyDataGridViewTextBoxColumn
            // 
            this.algoStrategyDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.algoStrategyDataGridViewTextBoxColumn.DataPropertyName = "algoStrategy";
            this.algoStrategyDataGridViewTextBoxColumn.HeaderText = "algoStrategy";
            this.algoStrategyDataGridViewTextBoxColumn.Name = "algoStrategyDataGridViewTextBoxColumn";
            this.algoStrategyDataGridViewTextBoxColumn.ReadOnly = true;
            this.algoStrategyDataGridViewTextBoxColumn.Width = 91;
            // 
            // orderIDDataGridViewTextBoxColumn
            // 
            this.orderIDDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.orderIDDataGridViewTextBoxColumn.DataPropertyName = "OrderID";
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.orderIDDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle10;
            this.orderIDDataGridViewTextBoxColumn.HeaderText = "OrderID";
            this.orderIDDataGridViewTextBoxColumn.MinimumWidth = 48;
            this.orderIDDataGridViewTextBoxColumn.Name = "orderIDDataGridViewTextBoxColumn";
            this.orderIDDataGridViewTextBoxColumn.ReadOnly = true;
            this.orderIDDataGridViewTextBoxColumn.Width = 69;
            // 
            // orderInfoBindingSource
            // 
            this.orderInfoBindingSource.DataSource = typeof(IBosa.OrderInfo);
            // 
            // dgEvents
            // 
            this.dgEvents.AllowUserToAddRows = false;
            this.dgEvents.AllowUserToDeleteRows = false;
            this.dgEvents.AllowUserToResizeRows = false;
            this.dgEvents.AutoGenerateColumns = false;
            this.dgEvents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgEvents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.eventTimeDataGridViewTextBoxColumn,
            this.eventTypeDataGridViewTextBoxColumn,
            this.eventMessageDataGridViewTextBoxColumn});
            this.dgEvents.DataSource = this.eventInfoBindingSource;
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle11.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle11.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle11.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle11.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle11.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgEvents.DefaultCellStyle = dataGridViewCellStyle11;
            this.dgEvents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgEvents.EnableHeadersVisualStyles = false;
            this.dgEvents.Location = new System.Drawing.Point(0, 0);
            this.dgEvents.MultiSelect = false;
            this.dgEvents.Name = "dgEvents";
            this.dgEvents.ReadOnly = true;
            this.dgEvents.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgEvents.RowHeadersVisible = false;
            this.dgEvents.RowHeadersWidth = 4;
            this.dgEvents.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgEvents.RowTemplate.Height = 20;
            this.dgEvents.Size = new System.Drawing.Size(801, 138);
            this.dgEvents.TabIndex = 0;
            this.dgEvents.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.grid_RowsAdded);
            // 
            // eventTimeDataGridViewTextBoxColumn
            // 
            this.eventTimeDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.eventTimeDataGridViewTextBoxColumn.DataPropertyName = "EventTime";
            dataGridViewCellStyle12.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle12.Format = "G";
            dataGridViewCellStyle12.NullValue = null;
            this.eventTimeDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle12;
            this.eventTimeDataGridViewTextBoxColumn.HeaderText = "EventTime";
            this.eventTimeDataGridViewTextBoxColumn.MinimumWidth = 65;
            this.eventTimeDataGridViewTextBoxColumn.Name = "eventTimeDataGridViewTextBoxColumn";
            this.eventTimeDataGridViewTextBoxColumn.ReadOnly = true;
            this.eventTimeDataGridViewTextBoxColumn.Width = 65;
            // 
            // eventTypeDataGridViewTextBoxColumn
            // 
            this.eventTypeDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.eventTypeDataGridViewTextBoxColumn.DataPropertyName = "EventType";
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.eventTypeDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle13;
            this.eventTypeDataGridViewTextBoxColumn.HeaderText = "EventType";
            this.eventTypeDataGridViewTextBoxColumn.MinimumWidth = 65;
            this.eventTypeDataGridViewTextBoxColumn.Name = "eventTypeDataGridViewTextBoxColumn";
            this.eventTypeDataGridViewTextBoxColumn.ReadOnly = true;
            this.eventTypeDataGridViewTextBoxColumn.Width = 65;
            // 
            // eventMessageDataGridViewTextBoxColumn
            // 
            this.eventMessageDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.eventMessageDataGridViewTextBoxColumn.DataPropertyName = "EventMessage";
            dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.eventMessageDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle14;
            this.eventMessageDataGridViewTextBoxColumn.HeaderText = "EventMessage";
            this.eventMessageDataGridViewTextBoxColumn.Name = "eventMessageDataGridViewTextBoxColumn";
            this.eventMessageDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // eventInfoBindingSource
            // 
            this.eventInfoBindingSource.DataSource = typeof(IBosa.EventInfo);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.eAllOrdersSymbol);
            this.panel1.Controls.Add(this.chbAllOrdersSymbolFilter);
            this.panel1.Controls.Add(this.chbAllOrdersStatusesFilter);
            this.panel1.Controls.Add(this.cbAllOrdersStatuses);
            this.panel1.Controls.Add(this.dtpAllOrdersDate);
            this.panel1.Controls.Add(this.chbAllOrdrersDateFilter);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(801, 25);
            this.panel1.TabIndex = 5;
            // 
            // eAllOrdersSymbol
            // 
            this.eAllOrdersSymbol.Location = new System.Drawing.Point(360, 0);
            this.eAllOrdersSymbol.Name = "eAllOrdersSymbol";
            this.eAllOrdersSymbol.Size = new System.Drawing.Size(100, 20);
            this.eAllOrdersSymbol.TabIndex = 5;
            this.eAllOrdersSymbol.TextChanged += new System.EventHandler(this.eAllOrdersSymbol_TextChanged);
            // 
            // chbAllOrdersSymbolFilter
            // 
            this.chbAllOrdersSymbolFilter.AutoSize = true;
            this.chbAllOrdersSymbolFilter.Checked = true;
            this.chbAllOrdersSymbolFilter.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbAllOrdersSymbolFilter.Location = new System.Drawing.Point(260, 3);
            this.chbAllOrdersSymbolFilter.Name = "chbAllOrdersSymbolFilter";
            this.chbAllOrdersSymbolFilter.Size = new System.Drawing.Size(94, 17);
            this.chbAllOrdersSymbolFilter.TabIndex = 4;
            this.chbAllOrdersSymbolFilter.Text = "filter by symbol";
            this.chbAllOrdersSymbolFilter.UseVisualStyleBackColor = true;
            this.chbAllOrdersSymbolFilter.CheckedChanged += new System.EventHandler(this.cbAllOrdrersFilter_CheckedChanged);
            // 
            // chbAllOrdersStatusesFilter
            // 
            this.chbAllOrdersStatusesFilter.AutoSize = true;
            this.chbAllOrdersStatusesFilter.Location = new System.Drawing.Point(5, 3);
            this.chbAllOrdersStatusesFilter.Name = "chbAllOrdersStatusesFilter";
            this.chbAllOrdersStatusesFilter.Size = new System.Drawing.Size(90, 17);
            this.chbAllOrdersStatusesFilter.TabIndex = 3;
            this.chbAllOrdersStatusesFilter.Text = "filter by status";
            this.chbAllOrdersStatusesFilter.UseVisualStyleBackColor = true;
            this.chbAllOrdersStatusesFilter.CheckedChanged += new System.EventHandler(this.cbAllOrdrersFilter_CheckedChanged);
            // 
            // cbAllOrdersStatuses
            // 
            this.cbAllOrdersStatuses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAllOrdersStatuses.FormattingEnabled = true;
            this.cbAllOrdersStatuses.Location = new System.Drawing.Point(99, 1);
            this.cbAllOrdersStatuses.Name = "cbAllOrdersStatuses";
            this.cbAllOrdersStatuses.Size = new System.Drawing.Size(121, 21);
            this.cbAllOrdersStatuses.TabIndex = 2;
            this.cbAllOrdersStatuses.SelectedIndexChanged += new System.EventHandler(this.cbAllOrders_SelectedIndexChanged);
            // 
            // dtpAllOrdersDate
            // 
            this.dtpAllOrdersDate.CustomFormat = "MM/dd/yyyy HH:mm:ss";
            this.dtpAllOrdersDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpAllOrdersDate.Location = new System.Drawing.Point(586, 0);
            this.dtpAllOrdersDate.Name = "dtpAllOrdersDate";
            this.dtpAllOrdersDate.Size = new System.Drawing.Size(135, 20);
            this.dtpAllOrdersDate.TabIndex = 1;
            this.dtpAllOrdersDate.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            // 
            // chbAllOrdrersDateFilter
            // 
            this.chbAllOrdrersDateFilter.AutoSize = true;
            this.chbAllOrdrersDateFilter.Location = new System.Drawing.Point(497, 3);
            this.chbAllOrdrersDateFilter.Name = "chbAllOrdrersDateFilter";
            this.chbAllOrdrersDateFilter.Size = new System.Drawing.Size(83, 17);
            this.chbAllOrdrersDateFilter.TabIndex = 0;
            this.chbAllOrdrersDateFilter.Text = "filter by date";
            this.chbAllOrdrersDateFilter.UseVisualStyleBackColor = true;
            this.chbAllOrdrersDateFilter.CheckedChanged += new System.EventHandler(this.cbAllOrdrersFilter_CheckedChanged);
            // 
            // pgAllOrders
            // 
            this.pgAllOrders.CausesValidation = false;
            this.pgAllOrders.CommandsDisabledLinkColor = System.Drawing.Color.Black;
            this.pgAllOrders.CommandsVisibleIfAvailable = false;
            this.pgAllOrders.Dock = System.Windows.Forms.DockStyle.Right;
            this.pgAllOrders.HelpVisible = false;
            this.pgAllOrders.Location = new System.Drawing.Point(804, 3);
            this.pgAllOrders.Name = "pgAllOrders";
            this.pgAllOrders.Size = new System.Drawing.Size(170, 534);
            this.pgAllOrders.TabIndex = 0;
            this.pgAllOrders.TabStop = false;
            this.pgAllOrders.ViewForeColor = System.Drawing.Color.Black;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dgConnectivity);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(977, 540);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Connectivity";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dgConnectivity
            // 
            this.dgConnectivity.AllowUserToAddRows = false;
            this.dgConnectivity.AllowUserToDeleteRows = false;
            this.dgConnectivity.AllowUserToResizeRows = false;
            this.dgConnectivity.AutoGenerateColumns = false;
            this.dgConnectivity.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgConnectivity.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3});
            this.dgConnectivity.DataSource = this.eventInfoBindingSource;
            dataGridViewCellStyle15.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle15.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle15.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle15.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle15.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle15.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgConnectivity.DefaultCellStyle = dataGridViewCellStyle15;
            this.dgConnectivity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgConnectivity.EnableHeadersVisualStyles = false;
            this.dgConnectivity.Location = new System.Drawing.Point(3, 3);
            this.dgConnectivity.MultiSelect = false;
            this.dgConnectivity.Name = "dgConnectivity";
            this.dgConnectivity.ReadOnly = true;
            this.dgConnectivity.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgConnectivity.RowHeadersVisible = false;
            this.dgConnectivity.RowHeadersWidth = 4;
            this.dgConnectivity.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgConnectivity.RowTemplate.Height = 20;
            this.dgConnectivity.Size = new System.Drawing.Size(971, 534);
            this.dgConnectivity.TabIndex = 1;
            this.dgConnectivity.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.grid_RowsAdded);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.dataGridViewTextBoxColumn1.DataPropertyName = "EventTime";
            dataGridViewCellStyle16.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle16.Format = "G";
            dataGridViewCellStyle16.NullValue = null;
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle16;
            this.dataGridViewTextBoxColumn1.HeaderText = "Time";
            this.dataGridViewTextBoxColumn1.MinimumWidth = 65;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 65;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "EventType";
            dataGridViewCellStyle17.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle17;
            this.dataGridViewTextBoxColumn2.HeaderText = "Type";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 65;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 65;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn3.DataPropertyName = "EventMessage";
            dataGridViewCellStyle18.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.dataGridViewTextBoxColumn3.DefaultCellStyle = dataGridViewCellStyle18;
            this.dataGridViewTextBoxColumn3.HeaderText = "Message";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.dgAllMessages);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(977, 540);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "All messages";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // dgAllMessages
            // 
            this.dgAllMessages.AllowUserToAddRows = false;
            this.dgAllMessages.AllowUserToDeleteRows = false;
            this.dgAllMessages.AllowUserToResizeRows = false;
            this.dgAllMessages.AutoGenerateColumns = false;
            this.dgAllMessages.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgAllMessages.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn4,
            this.dataGridViewTextBoxColumn5,
            this.dataGridViewTextBoxColumn6});
            this.dgAllMessages.DataSource = this.eventInfoBindingSource;
            dataGridViewCellStyle19.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle19.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle19.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle19.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle19.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle19.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle19.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgAllMessages.DefaultCellStyle = dataGridViewCellStyle19;
            this.dgAllMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAllMessages.EnableHeadersVisualStyles = false;
            this.dgAllMessages.Location = new System.Drawing.Point(3, 3);
            this.dgAllMessages.MultiSelect = false;
            this.dgAllMessages.Name = "dgAllMessages";
            this.dgAllMessages.ReadOnly = true;
            this.dgAllMessages.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgAllMessages.RowHeadersVisible = false;
            this.dgAllMessages.RowHeadersWidth = 4;
            this.dgAllMessages.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgAllMessages.RowTemplate.Height = 20;
            this.dgAllMessages.Size = new System.Drawing.Size(971, 534);
            this.dgAllMessages.TabIndex = 2;
            this.dgAllMessages.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.grid_RowsAdded);
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.dataGridViewTextBoxColumn4.DataPropertyName = "EventTime";
            dataGridViewCellStyle20.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle20.Format = "G";
            dataGridViewCellStyle20.NullValue = null;
            this.dataGridViewTextBoxColumn4.DefaultCellStyle = dataGridViewCellStyle20;
            this.dataGridViewTextBoxColumn4.HeaderText = "Time";
            this.dataGridViewTextBoxColumn4.MinimumWidth = 65;
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 65;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
            this.dataGridViewTextBoxColumn5.DataPropertyName = "EventType";
            dataGridViewCellStyle21.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dataGridViewTextBoxColumn5.DefaultCellStyle = dataGridViewCellStyle21;
            this.dataGridViewTextBoxColumn5.HeaderText = "Type";
            this.dataGridViewTextBoxColumn5.MinimumWidth = 65;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Width = 65;
            // 
            // dataGridViewTextBoxColumn6
            // 
            this.dataGridViewTextBoxColumn6.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn6.DataPropertyName = "EventMessage";
            dataGridViewCellStyle22.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.dataGridViewTextBoxColumn6.DefaultCellStyle = dataGridViewCellStyle22;
            this.dataGridViewTextBoxColumn6.HeaderText = "Message";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.ReadOnly = true;
            // 
            // btnOpenAppFolder
            // 
            this.btnOpenAppFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenAppFolder.Location = new System.Drawing.Point(877, 0);
            this.btnOpenAppFolder.Name = "btnOpenAppFolder";
            this.btnOpenAppFolder.Size = new System.Drawing.Size(103, 20);
            this.btnOpenAppFolder.TabIndex = 2;
            this.btnOpenAppFolder.Text = "Open App folder";
            this.btnOpenAppFolder.UseVisualStyleBackColor = true;
            this.btnOpenAppFolder.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblMsgPerSec
            // 
            this.lblMsgPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMsgPerSec.Location = new System.Drawing.Point(550, 0);
            this.lblMsgPerSec.Name = "lblMsgPerSec";
            this.lblMsgPerSec.Size = new System.Drawing.Size(200, 20);
            this.lblMsgPerSec.TabIndex = 8;
            this.lblMsgPerSec.Text = "0.0 Msg/Sec";
            this.lblMsgPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(985, 566);
            this.Controls.Add(this.btnOpenAppFolder);
            this.Controls.Add(this.lblMsgPerSec);
            this.Controls.Add(this.tcMain);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "MainForm";
            this.Text = "Main Form";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.tcMain.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgAllOrders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.orderInfoBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgEvents)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eventInfoBindingSource)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgConnectivity)).EndInit();
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgAllMessages)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TabControl tcMain;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.PropertyGrid pgAllOrders;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox chbAllOrdrersDateFilter;
        private System.Windows.Forms.DateTimePicker dtpAllOrdersDate;
        private System.Windows.Forms.ComboBox cbAllOrdersStatuses;
        private System.Windows.Forms.CheckBox chbAllOrdersStatusesFilter;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.DataGridView dgAllOrders;
        private System.Windows.Forms.DataGridView dgEvents;
        private System.Windows.Forms.BindingSource eventInfoBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn eventTimeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn eventTypeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn eventMessageDataGridViewTextBoxColumn;
        private System.Windows.Forms.BindingSource orderInfoBindingSource;
        private System.Windows.Forms.DataGridView dgConnectivity;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.DataGridView dgAllMessages;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private System.Windows.Forms.CheckBox chbAllOrdersSymbolFilter;
        private System.Windows.Forms.TextBox eAllOrdersSymbol;
        private System.Windows.Forms.Button btnOpenAppFolder;
        private System.Windows.Forms.DataGridViewTextBoxColumn genRefIDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn lastEventTimeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn statusDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn symbolDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn priceDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn amountDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sharesFilledDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sharesRemainingDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn algoStrategyDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn orderIDDataGridViewTextBoxColumn;
        private System.Windows.Forms.Label lblMsgPerSec;
    }
}
