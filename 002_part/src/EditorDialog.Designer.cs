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
        this.button3 = new System.Windows.Forms.Button();
        this.button6 = new System.Windows.Forms.Button();
        this.textBox3 = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // 
        // button3
        // 
        this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.button3.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.button3.ForeColor = System.Drawing.Color.White;
        this.button3.Location = new System.Drawing.Point(372, 485);
        this.button3.Name = "button3";
        this.button3.Size = new System.Drawing.Size(181, 48);
        this.button3.TabIndex = 2;
        this.button3.Text = "中止";
        this.button3.UseVisualStyleBackColor = true;
        this.button3.Click += new System.EventHandler(this.OnQuitCansel);
        // 
        // button6
        // 
        this.button6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.button6.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.button6.ForeColor = System.Drawing.Color.White;
        this.button6.Location = new System.Drawing.Point(41, 485);
        this.button6.Name = "button6";
        this.button6.Size = new System.Drawing.Size(181, 48);
        this.button6.TabIndex = 1;
        this.button6.Text = "決定";
        this.button6.UseVisualStyleBackColor = true;
        this.button6.Click += new System.EventHandler(this.SendQuit);
        // 
        // textBox3
        // 
        this.textBox3.BackColor = System.Drawing.Color.Black;
        this.textBox3.Font = new System.Drawing.Font("メイリオ", 30F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        this.textBox3.ForeColor = System.Drawing.Color.White;
        this.textBox3.Location = new System.Drawing.Point(12, 12);
        this.textBox3.Multiline = true;
        this.textBox3.Name = "textBox3";
        this.textBox3.Size = new System.Drawing.Size(628, 465);
        this.textBox3.TabIndex = 0;
        // 
        // Form12
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Black;
        this.ClientSize = new System.Drawing.Size(653, 545);
        this.Controls.Add(this.textBox3);
        this.Controls.Add(this.button3);
        this.Controls.Add(this.button6);
        this.Name = "Form12";
        this.Text = "補足";
        this.Load += new System.EventHandler(this.ItemSelecting);
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button button3;
    private System.Windows.Forms.Button button6;
    private System.Windows.Forms.TextBox textBox3;
}
