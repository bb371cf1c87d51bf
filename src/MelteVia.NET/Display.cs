using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MelteVia.NET
{
	/// <summary>
	/// フラグメント ディスプレイを表現するクラスです。このクラスは継承できません。
	/// </summary>
	public sealed class Display : ContextObject
	{
		// スキャナ。
		private Scanner m_Scanner;

		// コールバックを呼び出している間、参照を保持するためのフィールドです。
		private readonly SafeNativeMethods.TL_GuidanceImageAvailableCallback m_ImageAvailableCallback = OnImageAvailableCallback;

		// プロパティのキャッシュ。
		private readonly DisplayPartInfo m_Info;
		private int? m_Listener;

		/// <summary>
		/// 指定したスキャナ インスタンスを使用して、Display クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="scanner">このディスプレイを所有するスキャナ インスタンス。</param>
		internal Display( Scanner scanner, DisplayPartInfo info )
		{
			if( scanner == null )
			{
				throw new ArgumentNullException( "scanner" );
			}

			m_Scanner = scanner;
			m_Info = info;

			var description = new StringBuilder( SafeNativeMethods.TL_MAX_STRING_SIZE + 1 );
			Assert.Succeeded( SafeNativeMethods.TL_Guidance_GetDisplayPartDescription( m_Scanner.Handle, m_Info.Ident, description ) );
			Description = description.ToString();
		}


		/// <summary>
		/// アプリケーションで使用中のアンマネージ リソースの解放、リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクの実行を行います。
		/// </summary>
		/// <param name="disposing">このメソッドが明示的に呼び出されたか否かを示します。false はファイナライザによって呼び出されたことを示します。</param>
		protected override void Dispose( bool disposing )
		{
			if( IsDisposed )
			{
				return;
			}

			try
			{
				// ハンドルを保持している場合、このインスタンスはまだ使用中です。
				if( !m_Scanner.IsDisposed )
				{
					// 有効な間はリスナを無効にすると認識しているため、有効かどうか確認します。
					if( m_Listener != null )
					{
						DisableImageAvailableEvent();
					}
				}
			}
			catch
			{
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// アイデンティティを取得します。(Property ID=1)
		/// </summary>
		public int Ident
		{
			get { return m_Info.Ident; }
		}

		/// <summary>
		/// タイプを取得します。(Property ID=2)
		/// </summary>
		public DisplayType DisplayType
		{
			get { return m_Info.DisplayType; }
		}

		/// <summary>
		/// X座標を取得します。(Property ID=3)
		/// </summary>
		public int Left
		{
			get { return m_Info.Left; }
		}

		/// <summary>
		/// Y座標を取得します。(Property ID=4)
		/// </summary>
		public int Top
		{
			get { return m_Info.Top; }
		}

		/// <summary>
		/// 幅を取得します。(Property ID=5)
		/// </summary>
		public int Width
		{
			get { return m_Info.Width; }
		}

		/// <summary>
		/// 高さを取得します。(Property ID=6)
		/// </summary>
		public int Height
		{
			get { return m_Info.Height; }
		}

		/// <summary>
		/// 説明を取得します。(Property ID=7)
		/// </summary>
		public string Description
		{
			get;
			private set;
		}

		/// <summary>
		/// 現在の表示用の画像を使用できる状態になったときに発生するイベントです。(Event ID=0)
		/// </summary>
		public event EventHandler<DisplayImageAvailableEventArgs> ImageAvailable;

		/// <summary>
		/// このディスプレイの ImageAvailable イベントを有効にします。(Method ID=0)
		/// </summary>
		/// <param name="imageWidth">スキャナが返す前に、再スケーリングするための画像の幅。</param>
		/// <param name="imageHeight">スキャナが返す前に、再スケーリングするための画像の高さ。</param>
		public void EnableImageAvailableEvent( int imageWidth, int imageHeight )
		{
			int listener;
			Assert.Succeeded( SafeNativeMethods.TL_Guidance_RegisterListenerImageAvailable( m_Scanner.Handle, imageWidth, imageHeight, m_Info.Ident, Marshal.GetFunctionPointerForDelegate( m_ImageAvailableCallback ), Context, out listener ) );

			m_Listener = listener;
		}

		/// <summary>
		/// このディスプレイの ImageAvailable イベントを無効にします。(Method ID=1)
		/// </summary>
		public void DisableImageAvailableEvent()
		{
			Assert.Succeeded( SafeNativeMethods.TL_Guidance_UnregisterListenerImageAvailable( m_Scanner.Handle, m_Listener.Value ) );

			m_Listener = null;
		}

		/// <summary>
		/// このディスプレイを、指定した色にします。(Method ID=2)
		/// </summary>
		/// <param name="r">R の値。</param>
		/// <param name="g">G の値。</param>
		/// <param name="b">B の値。</param>
		public void SetColor( int r, int g, int b )
		{
			Assert.Succeeded( SafeNativeMethods.TL_Guidance_FillDisplay( m_Scanner.Handle, m_Info.Ident, r, g, b ) );
		}

		/// <summary>
		/// このディスプレイのコンテンツを指定したファイルの画像にします。(Method ID=3)
		/// </summary>
		/// <param name="path">画像ファイルへのパス。</param>
		public void SetContent( string path )
		{
			Assert.Succeeded( SafeNativeMethods.TL_Guidance_SetDisplayContentFromFile( m_Scanner.Handle, m_Info.Ident, path ) );
		}

		private void OnImageAvailable( DisplayImageAvailableEventArgs e )
		{
			var handler = ImageAvailable;
			if( handler == null )
			{
				return;
			}

			handler( this, e );
		}

		private static void OnImageAvailableCallback( IntPtr context, int image, int displayPart, float time )
		{
			var display = GCHandle.FromIntPtr( context ).Target as Display;
			if( display == null )
			{
				return;
			}

			try
			{
				display.OnImageAvailable( new DisplayImageAvailableEventArgs( Image.FromImageHandle( image ), time ) );
			}
			catch( Exception e )
			{
				display.OnCallbackFailed( new CallbackFailedEventArgs( e ) );
			}
		}
	}
}
