/*
 * Holds one server's host and port as strings plus a measured speed, which stays 0 until a
 * completed copy stores it through setSpeed.
 */
namespace gviewer
{
    public class SshServer
    {
        private string host;
        private string port;
        private double speed;

        public SshServer(string host, string port) 
        {
            this.host = host;
            this.port = port;
        }
        public string getHost() { return host; }
        public string getPort() { return port; }
        public void setSpeed(double speed) { this.speed = speed; }
        public double getSpeed() {  return speed; }
    }
}
