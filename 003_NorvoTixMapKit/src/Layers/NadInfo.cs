using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Nad info.
	/// </summary>
	internal class NadInfo: IDisposable
	{
		/// <summary>
		/// The name of the fname.
		/// </summary>
		string fname;
		/// <summary>
		/// The ct.
		/// </summary>
		CTable ct;
		/// <summary>
		/// The fs.
		/// </summary>
		FileStream fs;

		/// <summary>
		/// Every serialized type name is resolved only against the assembly that defines CTable,
		/// and the recorded assembly name is ignored. A name not found there throws
		/// SerializationException.
		/// </summary>
		private sealed class NadBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type t = typeof(CTable).Assembly.GetType (typeName);
				if (t == null) {
					throw new SerializationException ("Unexpected type: " + typeName);
				}
				return t;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NorvoTix.MapKit.Layers.NadInfo"/> class.
		/// </summary>
		/// <param name="name">表名.</param>
		internal NadInfo(string name)
		{
			// The field stays null until Ct is set; Nad_CTable_Init returns a new table and does
			// not assign this field.
			ct = null;
			InitNad (name);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NorvoTix.MapKit.Layers.NadInfo"/> class.
		/// </summary>
		/// <param name="fs">Fs.</param>
		internal NadInfo(FileStream fs)
		{
			ct = null;
			// The stream becomes owned by this instance, because Dispose closes it.
			this.fs = fs;
		}
			
		/// <summary>
		/// 初始化坐标系统转换表文件.
		/// </summary>
		/// <param name="name">文件的名字.</param>
		private void InitNad(string name)
		{
			this.fname = name;
			fs = ComFunc.GetDefaultConfigFile ("GISBaseInfo/"+fname,FileAccess.Read);
		}


		/// <summary>
		/// 不同的椭球体只能选择同样的椭球体的表才能投影
		/// </summary>
		/// <value>The ct.</value>
		internal CTable Ct
		{
			get{
				return this.ct;
			}
			set{
				this.ct = value;
			}	
		}

		/// <summary>
		/// 初始化坐标系统是否合乎规范.
		/// </summary>
		/// <returns>成功返回转换表,不成功返回null.</returns>
		internal CTable Nad_CTable_Init()
		{
			CTable ct = new CTable ();
            int cSize = 0;
            // The header length is taken as the serialized size of a default CTable. Reading
            // exactly that many bytes assumes the stored header serializes to the same length.
            cSize = GetObjectSize(ct);
            byte[] buffer = new byte[cSize];
            // A short read returns null instead of deserializing a partial buffer.
            if (cSize == fs.Read (buffer, 0, cSize)) {
                MemoryStream ms = new MemoryStream ();
                ms.Write (buffer, 0, cSize);
                ms.Position = 0;
                BinaryFormatter formatter = new BinaryFormatter ();
                formatter.Binder = new NadBinder ();
                ct = (CTable)formatter.Deserialize (ms);
            }
            else{
            return null;
            }

			// A grid size outside 1..100000 on either axis rejects the header.
			if (1 > ct.conversionMatrixLimits.lam || 100000 < ct.conversionMatrixLimits.lam || 1 > ct.conversionMatrixLimits.phi || 100000 < ct.conversionMatrixLimits.phi)
			{
				return null;
			}

			ct.id = ct.id.Replace (" ", string.Empty);
			ct.id = ct.id.Trim ();
			// Only the header is kept here; the grid is filled later by Nad_CTable_Load.
			ct.conversionMatrix = null;
			return ct;
		}

        private int GetObjectSize(Object obj)
		{
				MemoryStream ms = new MemoryStream();
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(ms, obj);
				ms.Position = 0;
				int size = Convert.ToInt32(ms.Length);
				return size;
		}


		/// <summary>
		/// Nads the c table load.
		/// </summary>
		/// <returns><c>true</c>, if c table load was nadd, <c>false</c> otherwise.</returns>
		/// <param name="ct">Ct.</param>
		internal bool Nad_CTable_Load(CTable ct)
		{
			// Rewinds to the start. The first Deserialize skips the header object and the second
			// reads the grid, which is accepted only if it holds exactly lam*phi points.
			fs.Seek (0, SeekOrigin.Begin);
			int length = ct.conversionMatrixLimits.lam * ct.conversionMatrixLimits.phi;
			BinaryFormatter formatter = new BinaryFormatter ();
			formatter.Binder = new NadBinder ();
			formatter.Deserialize (fs);
			FLP[] matrix = formatter.Deserialize (fs) as FLP[];
			if (matrix != null && matrix.Length == length) {
				ct.conversionMatrix = matrix;
			}
			else{
				ct.conversionMatrix = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Releases all resource used by the <see cref="NorvoTix.MapKit.Layers.NadInfo"/> object.
		/// </summary>
		/// <remarks>Call <see cref="Dispose"/> when you are finished using the
		/// <see cref="NorvoTix.MapKit.Layers.NadInfo"/>. The <see cref="Dispose"/> method leaves the
		/// <see cref="NorvoTix.MapKit.Layers.NadInfo"/> in an unusable state. After calling
		/// <see cref="Dispose"/>, you must release all references to the
		/// <see cref="NorvoTix.MapKit.Layers.NadInfo"/> so the garbage collector can reclaim the memory
		/// that the <see cref="NorvoTix.MapKit.Layers.NadInfo"/> was occupying.</remarks>
		public void Dispose()
		{
			fs.Close ();
			fs.Dispose ();
			GC.SuppressFinalize (this);
		}
	}
}
