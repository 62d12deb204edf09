namespace MdcQM.Plugin.DDE {
    partial class DDESetup {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.txtUKey = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.err = new System.Windows.Forms.ErrorProvider( this.components );
            this.txtService = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            ( ( System.ComponentModel.ISupportInitialize )( this.err ) ).BeginInit();
            this.SuspendLayout();
            // 
            // txtUKey
            // 
            this.txtUKey.Location = new System.Drawing.Point( 74, 5 );
            this.txtUKey.Name = "txtUKey";
            this.txtUKey.Size = new System.Drawing.Size( 181, 22 );
            this.txtUKey.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point( 3, 8 );
            this.label2.Margin = new System.Windows.Forms.Padding( 3, 8, 3, 8 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 65, 12 );
            this.label2.TabIndex = 2;
            this.label2.Text = "唯一識別：";
            // 
            // err
            // 
            this.err.ContainerControl = this;
            // 
            // txtService
            // 
            this.txtService.Location = new System.Drawing.Point( 74, 33 );
            this.txtService.Name = "txtService";
            this.txtService.Size = new System.Drawing.Size( 181, 22 );
            this.txtService.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 4, 36 );
            this.label1.Margin = new System.Windows.Forms.Padding( 3, 8, 3, 8 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 64, 12 );
            this.label1.TabIndex = 10;
            this.label1.Text = "DDE標題：";
            // 
            // DDESetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.txtService );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.txtUKey );
            this.Name = "DDESetup";
            this.Size = new System.Drawing.Size( 300, 200 );
            ( ( System.ComponentModel.ISupportInitialize )( this.err ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtUKey;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ErrorProvider err;
        private System.Windows.Forms.TextBox txtService;
        private System.Windows.Forms.Label label1;
    }
}
