// Stand-in for FullSerializer's direct converters: converters bound to exactly one model type.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
	public abstract class fsDirectConverter : fsConverter
	{
		public abstract Type ModelType { get; }

		public override bool CanProcess(Type type)
		{
			return type == ModelType;
		}
	}

	/// <summary>Writes TModel as a JSON object whose entries DoSerialize fills and DoDeserialize reads.</summary>
	public abstract class fsDirectConverter<TModel> : fsDirectConverter
	{
		public override Type ModelType
		{
			get { return typeof(TModel); }
		}

		public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
		{
			Dictionary<string, fsData> serializedDictionary = new Dictionary<string, fsData>();
			fsResult result = DoSerialize((TModel)instance, serializedDictionary);
			serialized = new fsData(serializedDictionary);
			return result;
		}

		public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
		{
			fsResult result = CheckType(data, fsDataType.Object);
			if (result.Failed)
			{
				return result;
			}
			TModel model = (TModel)instance;
			result += DoDeserialize(data.AsDictionary, ref model);
			instance = model;
			return result;
		}

		protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);

		protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
	}
}
