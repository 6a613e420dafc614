/*
 * Facial recognition partner event: detection, estimation and match details from the source, plus
 * four display fields kept out of JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Notifications
{
    public class FRPartnerEvent
    {
        /// <summary>
        /// Newtonsoft's StringEnumConverter reads and writes this enum as its name instead of a
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public FRPartnerType FacialRecognitionType { get; set; }  
        public Guid ResourceId { get; set; }

        public int AgeEstimation { get; set; }
        public string GenderEstimation { get; set; }
        public double GenderProbability { get; set; }
        public double LivenessScore { get; set; }
        public string FacemaskPresent { get; set; }
        public string FaceDetectionBox { get; set; }
        public string RightEye { get; set; }
        public string LeftEye { get; set; }
        public string DravavikResourceID { get; set; }
        public string CameraLocation { get; set; }
        public string CameraMap { get; set; }
        public DateTime LocalTime { get; set; }
        public double MatchScore { get; set; }
        public string MatchStatus { get; set; }
        public string ProbeImagePath { get; set; }
        public string MainPersonImage { get; set; }
        public string MatchedPerson { get; set; }
        public string MatchPersonGUID { get; set; }
        public string PeopleGroupMembership { get; set; } 
        public string ImageGroupMembership { get; set; } 
        /// <summary>
        /// These four use Newtonsoft's JsonIgnore, so that serializer neither reads nor writes
        /// them, and they stay null until caller code fills them.
        /// </summary>
        [JsonIgnore]
        public string EventLabel { get; set; }
        [JsonIgnore]
        public string CameraLabel { get; set; }
        [JsonIgnore]
        public string ImageURI { get; set; }
        [JsonIgnore]
        public string CutImageURI { get; set; }
    }

}
