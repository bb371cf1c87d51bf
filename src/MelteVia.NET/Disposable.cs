using System;

namespace MelteVia.NET
{
	/// <summary>
	/// 解放処理に対応したオブジェクトを表現します。
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		/// <summary>
		/// ファイナライザです。
		/// </summary>
		~Disposable()
		{
			// Dispose(bool disposing) が disposing=false として呼ばれます。
			Dispose( false );
		}

		/// <summary>
		/// 継承クラスを初期化します。
		/// </summary>
		public Disposable()
		{
			// 解放されていないことを設定します。
			IsDisposed = false;
		}

		/// <summary>
		/// このオブジェクトが解放済みか否かを取得します。(Property ID=0)
		/// </summary>
		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// オブジェクトが解放する時発生します。(Event ID=1)
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// アプリケーションで使用中のアンマネージ リソースの解放、リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクの実行を行います。
		/// </summary>
		public void Dispose()
		{
			// Dispose(bool disposing) が disposing=true として呼ばれます。
			Dispose( true );
			// このファイナライザは、オブジェクトの Dispose メソッドが呼ばれた時、実行不要になったのでキャンセルして
			// もらいます。これにより、余計なパフォーマンスを避けます。
			GC.SuppressFinalize( this ) ;
		}

		/// <summary>
		/// Dispose メソッドにより実装される処理です。
		/// 継承クラスは、このメソッドをオーバーライドして、解放処理を実装します。
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			// 既に解放されているならば、処理を抜けます。
			if( IsDisposed )
			{
				// Later calls return here, so Disposed is raised at most once.
				return;
			}

			// 解放済みは「はい」に設定します。
			IsDisposed = true;

			// Disposed event を発生させます。
			OnDisposed( EventArgs.Empty );
		}

		/// <summary>
		/// オブジェクトの解放時に発生するイベントです。
		/// </summary>
		private void OnDisposed( EventArgs e )
		{
			// The local copy keeps a handler that unsubscribes after the null check from causing a
			// null call.
			EventHandler handler = Disposed;
			if( handler == null )
			{
				return;
			}

			// Handler exceptions are swallowed so Dispose, including from the finalizer, still
			// completes with IsDisposed already true; one throwing handler skips the rest.
			try
			{
				handler( this, e );
			}
			catch
			{
			}
		}
	}
}
