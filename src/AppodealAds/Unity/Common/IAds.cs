using UnityEngine;

namespace AppodealAds.Unity.Common
{
	/// <summary>
	/// Appodeal banner callbacks; they may arrive off the main thread, so Unity API calls inside
	/// them must be marshalled.
	/// </summary>
	public interface IBannerAdListener
	{
		/// <summary>
		/// The method is called when ad is loaded.
		/// </summary>
		/// <param name="isPrecache">
		/// Параметр <code>int isPrecache</code> показывает загружен ли баннер впервые.<br>
		/// <code>isPrecache = 0</code> - загружен в первый раз. <br>
		/// <code>isPrecache = 1</code> - прегруженный баннер (был загружен ранее) от предыдущего запроса загрузки баннера.
		/// <br>
		/// The parameter <code>int isPrecache</code> shows if this ad was loaded first time or not.<br>
		/// <code>isPrecache = false</code> - ad is loaded first time. <br> <code>isPrecache = true</code> - pre-cached ad
		/// (it was loaded before) is shown.
		/// </param>
		void onBannerLoaded(bool isPrecache);

		/// <summary>
		/// The method is called when ad failed to load.
		/// </summary>
		/// <remarks>
		/// This method will be called only if the requested ad couldn't be loaded from server or cache.
		/// </remarks>
		void onBannerFailedToLoad();

		/// <summary>
		/// Метод <code>onBannerShown</code> вызывается, когда баннер появился на экране.<br>
		/// The method <code>onBannerShown</code> is called when banner is shown on screen.
		/// </summary>
		void onBannerShown();

		/// <summary>
		/// The method is called when user clicks ad.
		/// </summary>
		void onBannerClicked();
	}
	/// <summary>
	/// Non-skippable video callbacks; use the Closed finished flag to decide on a reward.
	/// </summary>
	public interface INonSkippableVideoAdListener
	{
		/// <summary>
		/// The method is called when new non skippable ad is loaded and ready to be displayed.
		/// </summary>
		void onNonSkippableVideoLoaded();

		/// <summary>
		/// The method is called when ad failed to load.
		/// </summary>
		/// <remarks>
		/// This method will be called only if the requested ad couldn't be loaded from server or cache.
		/// </remarks>
		void onNonSkippableVideoFailedToLoad();

		/// <summary>
		/// The method is called when non skippable video ad is showed.
		/// </summary>
		void onNonSkippableVideoShown();

		/// <summary>
		/// The method is called when non skippable video is played successfuly and is finished.
		/// </summary>
		void onNonSkippableVideoFinished();

		/// <summary>
		/// The method is called when ad is closed.
		/// </summary>
		/// <param name="finished">
		/// Параметр <code>bool</code> показывает просмотрена ли реклама до конца (<code>true</code>) или нажата кнопка
		/// закрытия se (<code>false</code>).<br> The parameter <code>bool</code> shows if ad was viewed till the end
		/// (<code>true</code>) or user clicked crass button (<code>false</code>).
		/// </param>
		void onNonSkippableVideoClosed(bool finished);
	}
	/// <summary>
	/// Permission results arrive as int: 1 means granted, 0 means denied.
	/// </summary>
	public interface IPermissionGrantedListener
	{
		/// <summary>
		/// The method is called when the requested permission response is recieved. 
		/// </summary>
		/// <param name="result">1 - permission granted, 0 - permission denied.</param>
		/// <remarks>
		/// The field result can be 1 (permission granted) or 0 (permission denied).
		/// </remarks>
		void writeExternalStorageResponse(int result);

		/// <summary>
		/// The method is called when the requested permission response is recieved. 
		/// </summary>
		/// <param name="result">1 - permission granted, 0 - permission denied.</param>
		/// <remarks>
		/// The field result can be 1 (permission granted) or 0 (permission denied).
		/// </remarks>
		void accessCoarseLocationResponse(int result);
	}
}
