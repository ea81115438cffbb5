/*
 * Holds one scan target as a data-contract record whose values come from the constructor, with
 * TotalHeight derived as height plus offset.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class Target
    {
        [DataMember]
        public String Id { get; set; }   

        [DataMember]
        public TargetFitType FitType { get; private set; }      
    
        [DataMember]
        public double Diameter { get; private set; }

        [DataMember]
        public String TypeName { get; private set; }
       

        /// <summary>
        /// Height and Offset have internal setters, so code in this assembly may change them after
        /// construction.
        /// </summary>
        [DataMember]
        public double Height { get; internal set; }

        [DataMember]
        public double Offset { get; internal set; }      

        public Target(String id, String typeName, TargetFitType fitType, double diameter,double heigth, double offset)
        {

            this.Id  = id;
            this.FitType = fitType;
            this.Diameter = diameter;
            this.TypeName = typeName;
            this.Height = heigth;
            this.Offset = offset;
        }

        public double TotalHeight
        {
           // Computed on each read and not serialized; height 10 with offset 2.5 gives 12.5.
           get { return Height + Offset; }
        }
    }
}
