/*
 * Drives a Windows Forms wizard page by page, setting controls and clicking Next, then reads the
 * generated package back through msiinfo. Each test gets its own sheet with a unique temporary
 * output folder, and Dispose closes the sheet. The first test builds a new merge module with
 * chosen features. The second checks that Next needs a product name after switching options, and
 * the third upgrades an existing package whose codes and features are read from it. The last
 * checks that a file that is not a package disables Next.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TestWizard;
using Xunit;

// The wizard from its start, driven as a user would; it needs a display (Xvfb).
public class WizardTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts on a fresh sheet.
    /// </summary>
    readonly TestWizardSheet _sheet = Program.CreateSheet();

    public WizardTests()
    {
        // Relative paths then resolve against the test output folder, where old.msi and
        // features.xml are also found.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        // A GUID-named folder keeps runs apart. The trailing separator lets tests append a file
        // name directly, as in targetMsiDir + "sqlany17.msi".
        _sheet.wizData.targetMsiDir = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        _sheet.Show();
        // DoEvents processes pending messages so the shown page is ready before any test inspects
        // it.
        Application.DoEvents();
    }

    public void Dispose()
    {
        _sheet.Close();
    }

    T Find<T>(string name) where T : Control
    {
        // The search covers child controls recursively, and Single throws unless exactly one
        // control has that name.
        return (T)_sheet.Controls.Find(name, true).Single();
    }

    bool Enabled(string button)
    {
        return Find<Button>(button).Enabled;
    }

    void Next()
    {
        Find<Button>("nextButton").PerformClick();
        // Pumping messages after the click lets the page change finish before assertions run.
        Application.DoEvents();
    }

    // The package as msitools reads it: a table exported, or the summary information.
    static string MsiInfo(string command, string package, string table = "")
    {
        // The command line is msiinfo, the command, the quoted package path and then the table.
        // With no table it ends in a space.
        var start = new System.Diagnostics.ProcessStartInfo("msiinfo", command + " \"" + package + "\" " + table)
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using (var process = System.Diagnostics.Process.Start(start))
        {
            // All output is read before the process is disposed, and the exit code is not checked,
            // so a failure shows up only as missing text in later asserts.
            return process.StandardOutput.ReadToEnd();
        }
    }

    [Fact]
    public void CreatesANewInstallThroughFeaturesDestinationAndReady()
    {
        WizardData data = _sheet.wizData;
        Assert.True(Find<RadioButton>("newInstallButton").Checked);
        // Next stays disabled until the product name box has text, and clearing the box disables
        // it again.
        Assert.False(Enabled("nextButton"));
        Find<TextBox>("productNameBox").Text = "Shop";
        Assert.True(Enabled("nextButton"));
        Find<TextBox>("productNameBox").Text = "";
        Assert.False(Enabled("nextButton"));
        Find<TextBox>("productNameBox").Text = "Shop";
        Find<CheckBox>("checkBox1").Checked = true;
        // checkBox1 is enabled only on a 64-bit OS. Having it checked is what later yields the
        // Server64 feature and the x64 template.
        Assert.Equal(Environment.Is64BitOperatingSystem, Find<CheckBox>("checkBox1").Enabled);
        // Guid.Parse throws unless a valid product code has already been generated for a new
        // install.
        Guid.Parse(data.productCode);
        Assert.Equal(data.targetMsiDir + "sqlany17.msi", data.msiName);

        Next();
        Assert.IsType<_4FeaturesPage>(_sheet.CurrentPage);
        Assert.Equal("Shop", data.productName);
        TreeView tree = Find<TreeView>("treeView1");
        Assert.True(tree.CheckBoxes);
        // The top-level feature nodes appear in this order with check boxes, which the upgrade
        // path turns off.
        Assert.Equal(new[] { "Server", "Client", "Samples" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Name).ToArray());
        tree.Nodes["Samples"].Checked = true;
        tree.Nodes["Client"].Nodes["ODBC"].Checked = false;

        Next();
        // Passing the features page copies the tree's check states into visibleFeatures.
        Assert.True(data.visibleFeatures["Samples"].Checked);
        Assert.False(data.visibleFeatures["Client"].Nodes["ODBC"].Checked);
        Assert.IsType<_5DestinationPage>(_sheet.CurrentPage);
        Find<RadioButton>("MSMButton").Checked = true;
        // Choosing MSM changes the file extension in the name box from .msi to .msm.
        Assert.Equal(data.targetMsiDir + "sqlany17.msm", Find<TextBox>("msiNameBox").Text);

        Next();
        Assert.Equal("MSM", data.msiType);
        Assert.True(Directory.Exists(data.targetMsiDir));
        Assert.IsType<_5ReadyPage>(_sheet.CurrentPage);
        Assert.Equal("Click Next to create the MSI file.", Find<Label>("label1").Text);
        Assert.True(Enabled("nextButton"));
        Assert.False(Enabled("finishButton"));

        Next();
        // The final Next builds the package and hides the sheet. msiinfo then exports the Property
        // and Feature tables as tab-separated text.
        Assert.False(_sheet.Visible);
        string properties = MsiInfo("export", data.msiName, "Property");
        Assert.Contains("ProductName\tShop", properties);
        Assert.Contains("ProductCode\t" + data.productCode, properties);
        Assert.Contains("UpgradeCode\t" + data.upgradeCode, properties);
        Assert.Contains("ProductVersion\t17.0.0.0", properties);
        string features = MsiInfo("export", data.msiName, "Feature");
        Assert.Contains("Samples\t\tSamples\t", features);
        Assert.Contains("ADONET\tClient\tADO.NET provider\t", features);
        // The unchecked ODBC node leaves no Feature row, while its sibling ADONET stays under
        // Client.
        Assert.DoesNotContain("ODBC", features);
        Assert.Contains("Server64\tServer\t", features);
        Assert.Contains("ModuleID", MsiInfo("export", data.msiName, "ModuleSignature"));
        Assert.Contains("Template: x64;0", MsiInfo("suminfo", data.msiName));
    }

    [Fact]
    public void OffersNextOnlyWithAProductName()
    {
        Find<RadioButton>("upgradeInstallButton").Checked = true;
        // Switching to upgrade and back must not leave Next enabled when there is no product name.
        Find<RadioButton>("newInstallButton").Checked = true;
        Assert.False(Enabled("nextButton"));
    }

    [Fact]
    public void UpgradesAnExistingPackage()
    {
        WizardData data = _sheet.wizData;
        Find<RadioButton>("upgradeInstallButton").Checked = true;
        Assert.False(Enabled("nextButton"));
        Find<TextBox>("oldMSIBox").Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "old.msi");
        // Choosing old.msi fills in the product name and both codes from that package, replacing
        // the generated product code.
        Assert.Equal("Old Product", Find<TextBox>("existingProductNameBox").Text);
        Assert.Equal("{6F1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D}", data.productCode);
        Assert.Equal("{0A1B2C3D-4E5F-4061-8273-94A5B6C7D8E9}", data.upgradeCode);
        Assert.True(Enabled("nextButton"));
        Assert.Equal(data.targetMsiDir + "sqlany17_upgrade.msi", data.msiName);

        Next();
        TreeView tree = Find<TreeView>("treeView1");
        // In upgrade mode the tree has no check boxes, and its states come from the old package:
        // Client and ODBC on, ADONET and Samples off.
        Assert.False(tree.CheckBoxes);
        Assert.True(data.treeView1.Nodes["Client"].Checked);
        Assert.True(data.treeView1.Nodes["Client"].Nodes["ODBC"].Checked);
        Assert.False(data.treeView1.Nodes["Client"].Nodes["ADONET"].Checked);
        Assert.False(data.treeView1.Nodes["Samples"].Checked);

        Next();
        // Three more clicks pass Destination and Ready and build the package.
        Next();
        Next();
        string properties = MsiInfo("export", data.msiName, "Property");
        Assert.Contains("ProductName\tOld Product", properties);
        Assert.Contains("ProductCode\t{6F1B2C3D-4E5F-4A6B-8C7D-9E0F1A2B3C4D}", properties);
        Assert.Contains("UpgradeCode\t{0A1B2C3D-4E5F-4061-8273-94A5B6C7D8E9}", properties);
        // Skip(3) drops the export's three header lines, and taking the first column of the
        // remaining rows leaves only Client and ODBC.
        Assert.Equal(new[] { "Client", "ODBC" }, MsiInfo("export", data.msiName, "Feature").Split('\n').Skip(3)
            .Where(l => l.Length > 0).Select(l => l.Split('\t')[0]).ToArray());
    }

    [Fact]
    public void RejectsAFileThatIsNoPackage()
    {
        Find<RadioButton>("upgradeInstallButton").Checked = true;

        // A file that is no package leaves only Back.
        Find<TextBox>("oldMSIBox").Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "features.xml");
        Assert.False(Enabled("nextButton"));
    }
}
