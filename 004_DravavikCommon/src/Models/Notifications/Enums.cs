/*
 * Partner kind codes numbered from 1, so 0 names no member; LPRPartnerType skips 2.
 */
namespace Dravavik.Common.Models.Notifications
{
    public enum FRPartnerType { AureusInsight = 1 }
    public enum LPRPartnerType { NeuralServer = 1, ValnebexLPR = 3 }
}
