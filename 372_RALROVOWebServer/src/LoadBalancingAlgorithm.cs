/*
 * Lists the load balancing choices; round robin is the sole member here.
 */
namespace RALROVO.WebServer
{
	public enum LoadBalancingAlgorithm
	{
		RoundRobin
	}
}
