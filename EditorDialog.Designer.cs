partial class EditorDialog {
    /// <summary>
    /// 必要なデザイナー変数です。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows フォーム デザイナーで生成されたコード

    /// <summary>
    /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディターで変更しないでください。
    /// </summary>
    private void InitializeComponent() {
        this.discardButton = new System.Windows.Forms.Button();
        this.confirmButton = new System.Windows.Forms.Button();
        this.textBox = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // 
        // discardButton
        // 
        this.discardButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.discardButton.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.discardButton.ForeColor = System.Drawing.Color.White;
        this.discardButton.Location = new System.Drawing.Point(372, 485);
        this.discardButton.Name = "button3";
        this.discardButton.Size = new System.Drawing.Size(181, 48);
        this.discardButton.TabIndex = 2;
        this.discardButton.Text = "中止";
        this.discardButton.UseVisualStyleBackColor = true;
        this.discardButton.Click += new System.EventHandler(this.OnQuitCansel);
        // 
        // confirmButton
        // 
        this.confirmButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.confirmButton.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.confirmButton.ForeColor = System.Drawing.Color.White;
        this.confirmButton.Location = new System.Drawing.Point(41, 485);
        this.confirmButton.Name = "button6";
        this.confirmButton.Size = new System.Drawing.Size(181, 48);
        this.confirmButton.TabIndex = 1;
        this.confirmButton.Text = "決定";
        this.confirmButton.UseVisualStyleBackColor = true;
        this.confirmButton.Click += new System.EventHandler(this.SendQuit);
        // 
        // textBox
        // 
        this.textBox.BackColor = System.Drawing.Color.Black;
        this.textBox.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.textBox.ForeColor = System.Drawing.Color.White;
        this.textBox.Location = new System.Drawing.Point(12, 12);
        this.textBox.Multiline = true;
        this.textBox.Name = "textBox3";
        this.textBox.Size = new System.Drawing.Size(628, 465);
        this.textBox.TabIndex = 0;
        // 
        // Form12
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Black;
        this.ClientSize = new System.Drawing.Size(653, 545);
        this.Controls.Add(this.textBox);
        this.Controls.Add(this.discardButton);
        this.Controls.Add(this.confirmButton);
        this.Name = "Form12";
        this.Text = "補足";
        this.Load += new System.EventHandler(this.EditorDialog_Load);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button discardButton;
    private System.Windows.Forms.Button confirmButton;
    private System.Windows.Forms.TextBox textBox;
}
