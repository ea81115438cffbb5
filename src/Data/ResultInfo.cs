/*
 * Holds the identifiers and address of one scan result as a data contract, for serialization with
 * the .NET DataContract serializer. The constructor is internal, so only code in this assembly
 * creates instances. All four properties have private setters, so values stay as constructed
 * within this class's public API.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Data {
    /// <summary>
    /// Only members marked DataMember are serialized, and here those are the four properties rather
    /// than their backing fields.
    /// </summary>
    [DataContractAttribute]
    public class ResultInfo : object
    {
		// Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ResultInfo(Guid resultId, Guid projectId, Guid setupId, string uri)
		{
			// Stores the values as given without checks, so an empty Guid or a null uri is kept as
			// is.
			this.Id = resultId;
			this.ProjectId = projectId;
			this.SetupId = setupId;
			this.Address = uri;
		}


		// Properties

		[DataMemberAttribute]
		public Guid Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.resultId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this.resultId = value; }
		}

		[DataMemberAttribute]
		public Guid ProjectId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.projectId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this.projectId = value; }
		}

		[DataMemberAttribute]
		public Guid SetupId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.setupId; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this.setupId = value; }
		}

		[DataMemberAttribute]
		public string Address
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.address; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set { this.address = value; }
		}


		// Fields
		private Guid resultId;
		private Guid projectId;
		private Guid setupId;
		private string address;
    }
}
