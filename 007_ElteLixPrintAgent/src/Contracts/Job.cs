/*
 * Enums that classify a job by where it came from, where it goes and what kind of transaction it
 * records.
 */
using System.IO;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent.Contracts
{
    public enum JobSource
    {
        Unknown,      
        Windows,    
        Uniprint,     
        Mac
    }

    public enum DestinationType
    {
        Unknown,    
        Network,    
        Local,      
        Fax,      
        File,   
        Ignore      
    }

    public enum TransactionType
    {
        /// <summary>
        /// Members have no explicit values, so each equals its position: Unknown is 0 and
        /// SecureDirect is 10. Inserting a member anywhere but the end shifts the numbers of those
        /// after it.
        /// </summary>
        Unknown,        
        Direct,         
        SecureReleased, 
        SecureDeleted,  
        Copy,           
        Fax,            
        Scan,           
        SecurePurged,   
        FailoverReleased,
        PolicyBlocked,
        SecureDirect,
    }
}
