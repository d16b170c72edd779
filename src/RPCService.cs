/*
 * Client for a remote-call endpoint that sends each request as a form post and reports the reply
 * through three listener lists: complete, ioerror and error. useService must run first: it does a
 * blocking two-step Diffie-Hellman exchange, and if the server offers it, every later payload is
 * encrypted with the derived key. send needs setMonoBehaviour first, because it starts a coroutine
 * on that object. The coroutine packs the request as BSON or JSON (per RPCOptions.type) and hands
 * it to the loader. Loader replies come back through _request_complateHandler, which parses the
 * reply lines and decodes the output with the same format and key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
using BrimeviaLib;


public class RPCService {
	private MonoBehaviour __unity;
	private RPCOptions __options;
	private URLLoader __loader;
	private string __url;
	/// <summary>
	/// Request counter sent as "id". It starts at 1 and goes up by one after each request is handed
	/// to the loader.
	/// </summary>
	private int __id;
	/// <summary>
	/// Shared key from the last key exchange; it is read only while __is_encrypt is true.
	/// </summary>
	private byte[] __key;
	private bool __is_encrypt;
	private RPCEncrypt __encrypt;
	private RPCDecrypt __decrypt;
	public delegate void onRPCResponse( RPCResponse callback );
	private onRPCResponse __completeHandler;
	private onRPCResponse __ioerrorHandler;
	private onRPCResponse __errorHandler;
	
	public RPCService() : this(new RPCOptions()) {}
	public RPCService( RPCOptions options ) {
		__options = options;
		
		__encrypt = new RPCEncrypt();
		__decrypt = new RPCDecrypt();
		
		__loader = new URLLoader();
		__loader.setMaxNumConcurrentRequests(options.maxNumConcurrentRequests);
		// Both the key exchange posts and normal calls raise these loader events, so the handlers
		// below must tell them apart.
		__loader.addEventListener("complete", new URLLoader.onURLResponse(_request_complateHandler));
		__loader.addEventListener("ioerror", new URLLoader.onURLResponse(_request_ioerrorHandler));
		
		__id = 1;
	}
	
	public void useService( string url ) {
		__url = url;
		// The exchange is blocking, so encryption is settled before useService returns.
		_key_exchange();
	}
	
	public void setMonoBehaviour( MonoBehaviour unity ) {
		__unity = unity;
		__loader.setMonoBehaviour(unity);
	}
	
	public void addEventListener( string type, onRPCResponse callback ) {
		switch( type.ToLower() ) {
			case "complete":
				__completeHandler += callback;
				break;
			case "ioerror":
				__ioerrorHandler += callback;
				break;
			case "error":
				__errorHandler += callback;
				break;
			default:
				break;
		}
	}
	
	/// <summary>
	/// Step one clears __is_encrypt, so if the server offers no usable parameters the service stays
	/// unencrypted.
	/// </summary>
	private void _key_exchange() {
		__is_encrypt = false;
		URLRequestData postData = new URLRequestData();
		postData["initkey"] = "1";
		postData["encrypt"] = "true";
		URLRequest request = new URLRequest( __url, postData );
		request.timeout = __options.timeout;
		__loader.load( request, false );
		_key_exchange_response( request.response.ToString() );
	}
	
	public void _key_exchange_response( string responseData ) {
		// The bit length asked for when the random private exponent is made; 128 also picks the
		// raw-byte key path below.
		uint keylen;	// Yes, this is uint32.
		byte[] _key = null;
		
		RPCResponse rpc_response = _response(responseData);
		if( rpc_response.output != null && rpc_response.output.ContainsKey( "keylen" ) ) {
			keylen = uint.Parse(rpc_response.output["keylen"].ToString());
		} else {
			keylen = 128;
		}
		
		// Encryption is offered only when "encrypt" holds a nested dictionary; a plain string
		// value there means unencrypted mode.
		if( rpc_response.output != null && rpc_response.output.ContainsKey("encrypt") && !(rpc_response.output["encrypt"] is string) ) {
			Dictionary<string, object> v = (Dictionary<string, object>)rpc_response.output["encrypt"];
			UTF8Encoding encoding = new UTF8Encoding();
			MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
			
			if( !v.ContainsKey("y") || !v.ContainsKey("p") ) {
				return;
			}
			// For keylen 128 this makes a 127-bit random number with bit 126 forced on, so the
			// exponent always has its full length.
			BigInteger private1 = BigInteger.GenerateRandom( (int) keylen-1 );
			private1.SetBit( keylen-2 );
			
			BigInteger public1 = BigInteger.Parse( (string) v["y"] );
			BigInteger prime = BigInteger.Parse( (string) v["p"] );
			BigInteger gen = BigInteger.Parse( (string) v["g"] );
			
			if( keylen == 128 ) {
				_key = new byte[16];
				
				// Shared secret y^private mod p, the server's public value raised to our private
				// exponent.
				byte[] shared_key = public1.ModPow(private1, prime).GetBytes();

				// Copies Math.Min(n,16) bytes from the start of the secret into the end of the
				// key. A 20-byte secret fills _key with bytes 0..15. A 10-byte secret fills
				// _key[6..15], and _key[0..5] stay zero.
				for( int i=1; i<=Math.Min(shared_key.Length,16); i++ ) {
					_key[16-i] = shared_key[Math.Min(shared_key.Length,16)-i];
				}
			} else {
				// Any other length hashes the decimal text of the secret with MD5, which always
				// gives a 16-byte key.
				_key = crypto.ComputeHash(encoding.GetBytes(public1.ModPow(private1, prime).ToString()));
			}
			
			__key = _key;
			// This is set before step two is sent, so the step-two reply is already decrypted with
			// the new key.
			__is_encrypt = (keylen != 0 ? true : false);
			
			URLRequestData postData = new URLRequestData();
			postData["initkey"] = "2";
			// Step two sends our public value g^private mod p, so the server can derive the same
			// secret.
			postData["encrypt"] = gen.ModPow(private1,prime).ToString();
			URLRequest request = new URLRequest( __url, postData );
			request.timeout = __options.timeout;
			__loader.load( request, false );
			rpc_response = _response( request.response.ToString() );
		} else {
			__is_encrypt = false;
		}
	}
	
	/// <summary>
	/// Turns each key=value line of a reply into a map entry. errno becomes an int and every other
	/// value stays a string; a repeated key keeps its last value.
	/// </summary>
	private Dictionary<string, object> __parse( string data ) {
		string[] text = data.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
		Dictionary<string, object> _preset = new Dictionary<string, object>();
		foreach( string val in text ) {
			int i = val.IndexOf('=');
			if( i > -1 ) {
				string k = val.Substring(0, i);
				// Drops the character after '=' and the last two of the line, so errno="0"; yields
				// key errno and value 0.
				string v = val.Substring(i+2, val.Length-i-4);
				switch( k ) {
					case "errno": _preset[k] = int.Parse(v); break;
					case "output": _preset[k] = v; break;
					default: _preset[k] = v; break;
				}
			}
		}
		return _preset;
	}
	
	public void send( RPCRequest rpc_data, bool bAsync ) {
		__unity.StartCoroutine( __send( rpc_data, bAsync ) );
	}
	
	private IEnumerator __send( RPCRequest data, bool bAsync ) {
		// Yields once before any work, so serialization and loading happen in a later step of the
		// coroutine, not inside send.
		yield return this;
		URLRequest request = _request(data);
		if( request == null ) {
			yield break;
		}
		request.timeout = __options.timeout;
		__loader.load( request, bAsync );
		__id++;
	}

	/// <summary>
	/// Returns null when serialization fails, after error listeners get a SERIALIZE response;
	/// __send then stops without loading.
	/// </summary>
	private URLRequest _request( RPCRequest rpc_data ) {
		URLRequestData urlRequestData = new URLRequestData();
		urlRequestData["id"] = __id.ToString();
		
		string requestString = string.Empty;
		Dictionary<string, object> _send_data = rpc_data.ToPack();
		
		try {
			if( __options.type == "bson" ) {
				byte[] bson_data = Metsys.Bson.BSON.ToBSON( _send_data );
				// With encryption on, the packed bytes or text go through __encrypt with the
				// shared key; without it they are only encoded as a string.
				if( __is_encrypt.Equals(true) ) {
					__encrypt.encrypt(bson_data, __key);
					requestString = __encrypt.getString();
				} else {
					requestString = __encrypt.getEncodingString(bson_data);
				}
			} else {
				string json_data = fastJSON.JSON.Instance.ToJSON(_send_data);
				if( __is_encrypt.Equals(true) ) {
					__encrypt.encrypt(json_data, __key);
					requestString = __encrypt.getString();
				} else {
					requestString = __encrypt.getEncodingString(json_data);
				}
			}
		} catch( Exception e ) {
			// 序列化失敗
			__errorHandler( new RPCResponse( new Dictionary<string, object>(), RPCError.SERIALIZE, e.Message ) );
			return null;
		}
		
		urlRequestData["params"] = requestString;
		
		URLRequest request = new URLRequest( __url, urlRequestData );
		return request;
	}
	
	/// <summary>
	/// Every path returns a response: a format failure or a nonzero errno returns the raw parsed
	/// map as output. Only errno 0 leads to decoding the output field.
	/// </summary>
	private RPCResponse _response( string data ) {
		string hex = string.Empty;
		string json = string.Empty;
		Dictionary<string, object> result = __parse(data);
		Dictionary<string, object> _output = new Dictionary<string, object>();
		
		RPCResponse r = null;
		if( !checkResponseFormatIsCorrect(result) ) {
			r = new RPCResponse( result, (int)result["errno"], (string)result["errstr"] );
			return r;
		}
		int errno = (int)result["errno"];
		if( errno != 0 ) {
			r = new RPCResponse(result, errno, (string)result["errstr"]);
			return (r);
		}

		try {
			if( __options.type == "bson" ) {
				byte[] bson_data;
				
				if( __is_encrypt.Equals(true) ) {
					__decrypt.decrypt((string)result["output"], __key);
					bson_data = __decrypt.getBytes();
				} else {
					bson_data = __decrypt.getDecodingBytes((string)result["output"]);
				}
				
				_output = (Dictionary<string, object>) Metsys.Bson.BSON.Parse<Dictionary<string, object>>( bson_data );
			} else {
				if( __is_encrypt.Equals(true) ) {
					__decrypt.decrypt((string)result["output"], __key);
					json = __decrypt.getString();
					if( (int)result["errno"] != 0 ) {
						hex = __decrypt.getDecodingString( (string)result["errstr"] );
					} else {
						hex = (string)result["errstr"];
					}
				} else {
					json = __decrypt.getDecodingString((string)result["output"]);
				}
				_output = (Dictionary<string, object>) fastJSON.JSON.Instance.Parse(json);
			}
		} catch( Exception e ) {
			// 反序列化失敗
			result["errno"] = 4;
			// A decode failure keeps the empty output and turns the reply into errno 4 with the
			// exception message.
			result["errstr"] = e.Message;
		}
			
		r = new RPCResponse( _output, (int)result["errno"], (string)result["errstr"] );
		return r;
	}
	
	/// <summary>
	/// Adds null placeholders for missing errno or errstr, so the caller can index both keys. On
	/// failure it sets errno to DATA_FORMAT and errstr to the Base64 of a "[Client]" message.
	/// </summary>
	private bool checkResponseFormatIsCorrect( Dictionary<string, object> result ) {
		string responseString = string.Empty;
		if( !result.ContainsKey("errno") ) {
			responseString += "Can't found 'errno' from result\n";
			result.Add("errno", null);
		}
		if( !result.ContainsKey("errstr") ) {
			responseString += "Can't found 'errstr' from result\n";
			result.Add("errstr", null);
		}
		if( string.IsNullOrEmpty(responseString) ) {
			return true;
		}
		responseString = responseString + "Result is '" + ContainerToString.getDictionaryContent(result) + "'";
		result["errno"] = RPCError.DATA_FORMAT;
		result["errstr"] = Base64.encode("[Client] " + responseString);
		return false;
	}
	
	private void _request_complateHandler( URLResponse callback ) {
		RPCResponse rpc_response = _response(callback.ToString());
		if( rpc_response == null ) {
			return;
		}
		if( rpc_response.errno == 0 ) {
			// Key exchange replies carry "initkey" in their request, so they never reach complete
			// listeners; their errors still reach error listeners.
			if( !callback.request.data.IsExists("initkey") ) {
				__completeHandler(rpc_response);
			}
		} else {
			__errorHandler(rpc_response);
		}
	}
	
	private void _request_ioerrorHandler( URLResponse callback ) {
		RPCResponse rpc_response = new RPCResponse( new Dictionary<string, object>(), RPCError.IOERROR, callback.ToString() );
		__ioerrorHandler(rpc_response);
	}
	
	/// <summary>
	/// Lets outside code push a loader response through the same path as the loader's complete
	/// event.
	/// </summary>
	public void UpdateAsyncMessage( URLResponse callback ) {
		_request_complateHandler(callback);
	}
}
