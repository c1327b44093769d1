/*
 * Plain data holders: each MINFO carries timing values and a list of NINFO duration records.
 */
namespace cymeNo.Views;

internal class MINFO
{
	public int mindex;
	public double startms;
	public DateTime entertime;
	public List<NINFO> listN;
}

internal class NINFO
{
	public int nindex;
	public int noteduration;
	public int matchduration;
	public int fullduration;
}
