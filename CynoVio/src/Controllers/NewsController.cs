namespace CynoVio.Controllers
{
	/// <summary>
	/// Keeps the news text that the SDK fetched from the master, for the main form.
	/// </summary>
	public class NewsController
	{
		private string news;

		public string News
		{
			get
			{
				return news;
			}
		}

		public void Init()
		{
			int size = 0;
			news = Program.AA3DCDSSdk.GetNews(ref size);
		}

		public void Free()
		{
			news = null;
		}
	}
}
