using Box.Excel.AddIn;
using Xunit;

public class CommonFunctionsTests
{
    [Fact]
    public void StartupSetsGlobalsAndMakesTheSemaphore()
    {
        var addIn = new ThisAddIn(new Microsoft.Office.Interop.Excel.Application("16.0", 1033));
        addIn.OnStartup();

        Assert.Same(addIn, Globals.ThisAddIn);
        Assert.Equal(0, addIn.ClosingDocumentSemaphore.CurrentCount);
    }
}
