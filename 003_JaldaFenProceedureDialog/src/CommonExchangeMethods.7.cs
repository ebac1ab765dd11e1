namespace JaldaFen.ProceedureDialog
{
	public partial class CommonExchangeMethods
	{
	}
}
